namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the AssemblyRefOs table (ECMA-335 II.22.6). Unused; should be empty.
    /// </summary>
    public class AssemblyRefOsRow : MetadataRow
    {
        public uint OSPlatformId { get; set; }

        public uint OSMajorVersion { get; set; }

        public uint OSMinorVersion { get; set; }

        [SimpleIndex(MetadataTableNumber.AssemblyRef)]
        public CodedIndex AssemblyRef { get; set; }
    }
}
