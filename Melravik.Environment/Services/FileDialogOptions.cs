namespace Melravik.Environment.Services
{
    /// <summary>
    /// Settings and results of a file dialog.
    /// </summary>
    public class FileDialogOptions
    {
        public UiString Title { get; set; }
        public FileType[] FileTypes { get; set; }
        public FileType SelectedFileType { get; set; }
        public bool AllowMultiple { get; set; }
        public string InitialDirectory { get; set; }
        public string InitialFileName { get; set; }

        /// <summary>
        /// The chosen files; null when the dialog was cancelled.
        /// </summary>
        public string[] FileNames { get; set; }
    }
}
