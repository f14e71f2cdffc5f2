namespace Melravik.Controls
{
    /// <summary>
    /// The tab that DocumentTabGroup creates for each document. It keeps the default style key of
    /// TabbedDocumentItem, so one style serves both.
    /// </summary>
    public class DocumentTab : TabbedDocumentItem
    {
    }
}
