using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Indicates the type of method data section for a method body.
    /// </summary>
    [Flags]
    internal enum MethodDataSectionFlags
    {
        /// <summary>
        /// Exception Handler Table
        /// </summary>
        ExceptionHandlerTable = 1,

        /// <summary>
        /// Reserved
        /// </summary>
        OptIL = 2, 
        /// <summary>
        /// FatFormat and MoreSections are the high bits of the section kind byte. They combine with
        /// the kind held in the low bits.
        /// </summary>
        FatFormat = 0x40, 
        MoreSections = 0x80, 
    }
}
