namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Implements a threshold interface for assemblies in which metadata databases are stored.
    /// </summary>
    public interface IHaveMetadata
    {
        /// <summary>
        /// Gets the metadata database for the assembly.
        /// </summary>
        MetadataContainer Metadata { get; }
    }
}
