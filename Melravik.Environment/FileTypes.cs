/*
 * Shared file types for CSV, tab-delimited text and XML, each with a display name from Messages
 * and one wildcard extension pattern.
 */
namespace Melravik.Environment
{
    public static class FileTypes
    {
        public static readonly FileType CsvFileType = new FileType(UiString.FromString(Messages.CsvFormatName), new string[] { "*.csv" }, null);
        public static readonly FileType TabDelimitedFileType = new FileType(UiString.FromString(Messages.TabDelimitedFormatName), new string[] { "*.txt" }, null);
        public static readonly FileType XmlFileType = new FileType(UiString.FromString(Messages.XmlFormatName), new string[] { "*.xml" }, null);
    }
}
