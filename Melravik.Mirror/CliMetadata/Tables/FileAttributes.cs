using System;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// Defines custom attribute types for file table entries.
    /// </summary>
    [Flags]
    public enum FileAttributes
    {
        /// <summary>
        /// Indicates that the referenced file has a metadata table.
        /// </summary>
        ContainsMetaData = 0x0,

        /// <summary>
        /// Indicates that the referenced file does not have a metadata table.
        /// </summary>
        ContainsNoMetaData = 0x0001,
    }
}
