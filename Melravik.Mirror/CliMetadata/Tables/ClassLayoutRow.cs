namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the ClassLayout table (ECMA-335 II.22.8). Explicit packing and size of a type.
    /// </summary>
    public class ClassLayoutRow : MetadataRow
    {
        public ushort PackingSize { get; set; }

        public uint ClassSize { get; set; }

        [SimpleIndex(MetadataTableNumber.TypeDef)]
        public CodedIndex Parent { get; set; }
    }
}
