namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the Module table (ECMA-335 II.22.30). The module itself; one row.
    /// </summary>
    public class ModuleRow : MetadataRow
    {
        public ushort Generation { get; set; }

        public StringRef Name { get; set; }

        public GuidRef Mvid { get; set; }

        public GuidRef EncId { get; set; }

        public GuidRef EncBaseId { get; set; }
    }
}
