namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the InterfaceImpl table (ECMA-335 II.22.23). An interface that a type implements.
    /// </summary>
    public class InterfaceImplRow : MetadataRow
    {
        [SimpleIndex(MetadataTableNumber.TypeDef)]
        public CodedIndex Class { get; set; }

        [CodedIndex(CodedIndexType.TypeDefOrRef)]
        public CodedIndex Interface { get; set; }
    }
}
