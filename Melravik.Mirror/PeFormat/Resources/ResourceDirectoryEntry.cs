namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// One entry of a resource directory (IMAGE_RESOURCE_DIRECTORY_ENTRY).
    /// </summary>
    public class ResourceDirectoryEntry
    {
        /// <summary>
        /// A numeric id, or with bit 31 set the offset of a <see cref="ResourceDirectoryString"/>.
        /// </summary>
        public uint NameOrId { get; private set; }

        /// <summary>
        /// The offset of a <see cref="ResourceDataEntry"/>, or with bit 31 set of a subdirectory;
        /// offsets count from the start of the resource section's root directory.
        /// </summary>
        public uint Offset { get; private set; }

        public bool HasName
        {
            get { return (NameOrId & 0x80000000) != 0; }
        }

        public bool IsDirectory
        {
            get { return (Offset & 0x80000000) != 0; }
        }
    }
}
