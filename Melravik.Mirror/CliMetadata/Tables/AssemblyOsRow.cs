namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the AssemblyOs table (ECMA-335 II.22.3). Unused; should be empty.
    /// </summary>
    public class AssemblyOsRow : MetadataRow
    {
        public uint OSPlatformID { get; set; }

        public uint OSMajorVersion { get; set; }

        public uint OSMinorVersion { get; set; }
    }
}
