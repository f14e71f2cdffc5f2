namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// The 16-byte leaf entry of the resource tree (IMAGE_RESOURCE_DATA_ENTRY).
    /// </summary>
    public class ResourceDataEntry
    {
        /// <summary>
        /// The RVA of the resource's data.
        /// </summary>
        public uint OffsetToData { get; private set; }

        public uint Size { get; private set; }

        public uint CodePage { get; private set; }

        public uint Reserved { get; private set; }
    }
}
