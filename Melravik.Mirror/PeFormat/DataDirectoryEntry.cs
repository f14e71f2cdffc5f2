namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// One entry of the optional header's data directory, or a directory inside the CLI header.
    /// </summary>
    public class DataDirectoryEntry
    {
        public uint VirtualAddress { get; private set; }

        public uint Size { get; private set; }
    }
}
