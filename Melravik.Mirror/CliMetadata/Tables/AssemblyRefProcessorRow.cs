namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the AssemblyRefProcessor table (ECMA-335 II.22.7). Unused; should be empty.
    /// </summary>
    public class AssemblyRefProcessorRow : MetadataRow
    {
        public uint Processor { get; set; }

        [SimpleIndex(MetadataTableNumber.AssemblyRef)]
        public CodedIndex AssemblyRef { get; set; }
    }
}
