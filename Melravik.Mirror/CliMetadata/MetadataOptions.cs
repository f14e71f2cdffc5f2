using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Designates options for resolving non-existent heap references.
    /// </summary>
    [Flags]
    public enum MetadataOptions
    {
        /// <summary>
        /// None is zero, so these flags can be combined with | and tested with &amp;. Each flag
        /// covers one heap.
        /// </summary>
        None = 0,

        /// <summary>
        /// Any invalid string index generates an empty string.
        /// </summary>
        ResolveInvalidStringsToNull = 1,

        /// <summary>
        /// Any invalid user string index generates an empty string.
        /// </summary>
        ResolveInvalidUserStringsToNull = 2,

        /// <summary>
        /// Any invalid blob index generates an empty byte array.
        /// </summary>
        ResolveInvalidBlobsToNull = 4
    }
}
