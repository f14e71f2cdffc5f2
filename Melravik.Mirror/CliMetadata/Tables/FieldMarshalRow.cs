/*
 * One FieldMarshal row: a coded parent and the blob describing its native marshalling type.
 */
namespace Melravik.Mirror.CliMetadata.Tables
{
  public class FieldMarshalRow : MetadataRow
  {
    [CodedIndex(CodedIndexType.HasFieldMarshal)]
    public CodedIndex Parent { get; set; }

    public BlobRef NativeType { get; set; }
  }
}
