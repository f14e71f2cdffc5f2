/*
 * One File table row: flags, a name in #Strings and a hash blob.
 */
namespace Melravik.Mirror.CliMetadata.Tables
{
  public class FileRow : MetadataRow
  {
    public int Flags { get; set; }

    public StringRef Name { get; set; }

    public BlobRef HashValue { get; set; }
  }
}
