namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the FieldLayout table (ECMA-335 II.22.16). The explicit offset of a field.
    /// </summary>
    public class FieldLayoutRow : MetadataRow
    {
        public uint Offset { get; set; }

        [SimpleIndex(MetadataTableNumber.Field)]
        public CodedIndex Field { get; set; }
    }
}
