namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the NestedClass table (ECMA-335 II.22.32). A nested type and the type that encloses it.
    /// </summary>
    public class NestedClassRow : MetadataRow
    {
        [SimpleIndex(MetadataTableNumber.TypeDef)]
        public CodedIndex NestedClass { get; set; }

        [SimpleIndex(MetadataTableNumber.TypeDef)]
        public CodedIndex EnclosingClass { get; set; }
    }
}
