namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the CustomAttribute table (ECMA-335 II.22.10). A custom attribute applied to a metadata item.
    /// </summary>
    public class CustomAttributeRow : MetadataRow
    {
        [CodedIndex(CodedIndexType.HasCustomAttribute)]
        public CodedIndex Parent { get; set; }

        [CodedIndex(CodedIndexType.CustomAttributeType)]
        public CodedIndex Type { get; set; }

        public BlobRef Value { get; set; }
    }
}
