namespace Melravik.PeInspector.CliMetadata
{
  internal class FieldMarshalRow : MetadataRow
  {
    [CodedIndex(CodedIndexType.HasFieldMarshal)]
    public CodedIndex Parent { get; set; }

    public BlobRef NativeType { get; set; }
  }
}
