namespace Melravik.PeInspector.CliMetadata
{
  internal class FileRow : MetadataRow
  {
    public int Flags { get; set; }

    public StringRef Name { get; set; }

    public BlobRef HashValue { get; set; }
  }
}
