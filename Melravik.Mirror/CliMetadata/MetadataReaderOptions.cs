using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Designates options for processing an assembly's metadata.
    /// </summary>
    [Flags]
    public enum MetadataReaderOptions
    {
        /// <summary>
        /// None is zero. With None set, invalid table-heap indexes are not ignored.
        /// </summary>
        None = 0,

        /// <summary>
        /// Ignore invalid indeces into the tables heap.
        /// </summary>
        AllowInvalidIndex = 1
    }
}
