namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the AssemblyRef table (ECMA-335 II.22.5). A referenced assembly.
    /// </summary>
    public class AssemblyRefRow : MetadataRow
    {
        public ushort MajorVersion { get; set; }

        public ushort MinorVersion { get; set; }

        public ushort BuildNumber { get; set; }

        public ushort RevisionNumber { get; set; }

        public uint Flags { get; set; }

        public BlobRef PublicKeyOrToken { get; set; }

        public StringRef Name { get; set; }

        public StringRef Culture { get; set; }

        public BlobRef HashValue { get; set; }
    }
}
