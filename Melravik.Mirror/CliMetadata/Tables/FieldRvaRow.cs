namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the FieldRva table (ECMA-335 II.22.18). The initial data of a field.
    /// </summary>
    public class FieldRvaRow : MetadataRow
    {
        public int Rva { get; set; }

        [SimpleIndex(MetadataTableNumber.Field)]
        public CodedIndex Field { get; set; }
    }
}
