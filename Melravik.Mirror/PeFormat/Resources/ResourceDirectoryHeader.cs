namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// The 16-byte header of a resource directory (IMAGE_RESOURCE_DIRECTORY); its entries follow,
    /// the named ones first.
    /// </summary>
    public class ResourceDirectoryHeader
    {
        public uint Characteristics { get; private set; }

        public uint TimeDateStamp { get; private set; }

        public ushort MajorVersion { get; private set; }

        public ushort MinorVersion { get; private set; }

        public ushort NumberOfNamedEntries { get; private set; }

        public ushort NumberOfIdEntries { get; private set; }
    }
}
