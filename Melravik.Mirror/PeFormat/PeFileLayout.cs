namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// File offsets of the headers, filled in by <see cref="PeModule.Open(string)"/> as it reads them.
    /// </summary>
    public class PeFileLayout
    {
        public uint NewExeHeaderOffset { get; set; }

        public uint OptionalHeaderOffset { get; set; }

        public uint SectionHeaderTableOffset { get; set; }

        public uint Cor20HeaderOffset { get; set; }

        public uint CliMetadataRootOffset { get; set; }
    }
}
