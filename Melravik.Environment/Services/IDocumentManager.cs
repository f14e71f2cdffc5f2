namespace Melravik.Environment.Services
{
    public interface IDocumentManager
    {
        /// <summary>
        /// Adds the document to the open documents if it is not there, and makes it active.
        /// </summary>
        void ShowDocument(DocumentViewModel document);

        /// <summary>
        /// Opens the file with the editor that handles its type and shows it; returns null when no
        /// editor does.
        /// </summary>
        DocumentViewModel OpenDocumentFromFile(string fileName);
    }
}
