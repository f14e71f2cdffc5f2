namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the PropertyMap table (ECMA-335 II.22.35). The first property of a type; its properties run up to the next row's first one.
    /// </summary>
    public class PropertyMapRow : MetadataRow
    {
        [SimpleIndex(MetadataTableNumber.TypeDef)]
        public CodedIndex Parent { get; set; }

        [SimpleIndex(MetadataTableNumber.Property)]
        public CodedIndex PropertyList { get; set; }
    }
}
