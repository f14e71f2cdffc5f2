using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Defines header information for a method body.
    /// </summary>
    [Flags()]
    internal enum MethodBodyFlags
    {
        /// <summary>
        /// The header values share low bits: HasFatHeader (3) includes HasTinyHeader's bit (2).
        /// Compare the low two bits for equality rather than using HasFlag.
        /// </summary>
        None = 0,

        /// <summary>
        /// Method has a fat header.
        /// </summary>
        HasFatHeader = 3,

        /// <summary>
        /// Method has a tiny header.
        /// </summary>
        HasTinyHeader = 2,
        /// <summary>
        /// MoreSections and InitLocals sit above the two header-format bits.
        /// </summary>
        MoreSections = 8,
        InitLocals = 16
    }
}
