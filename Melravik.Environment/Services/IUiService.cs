namespace Melravik.Environment.Services
{
    /// <summary>
    /// The file dialogs of the user interface.
    /// </summary>
    public interface IUiService
    {
        /// <summary>
        /// Shows an open dialog and returns the same options object, with FileNames filled (null
        /// when cancelled) and SelectedFileType written back.
        /// </summary>
        FileDialogOptions ShowOpenFileDialog(FileDialogOptions options);

        /// <summary>
        /// Shows a save dialog; returns the chosen path, or null when cancelled, and writes the
        /// chosen type back to SelectedFileType.
        /// </summary>
        string ShowSaveFileDialog(FileDialogOptions options);
    }
}
