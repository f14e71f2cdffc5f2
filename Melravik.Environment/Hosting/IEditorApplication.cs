namespace Melravik.Environment.Hosting
{
    public interface IEditorApplication
    {
        /// <summary>
        /// Opens the file with the editor that handles its type; returns null when none does.
        /// </summary>
        DocumentViewModel OpenDocumentFromFile(string fileName);
    }
}
