namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the AssemblyProcessor table (ECMA-335 II.22.4). Unused; should be empty.
    /// </summary>
    public class AssemblyProcessorRow : MetadataRow
    {
        public uint Processor { get; set; }
    }
}
