using System;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Defines options for the UnDecorateSymbolName function.
    /// </summary>
    [Flags]
    public enum UndecorateOptions
    {
        /// <summary>
        /// The full declaration (UNDNAME_COMPLETE).
        /// </summary>
        UNDNAME_COMPLETE = 0,

        /// <summary>
        /// Only the name, valued 0x1000.
        /// </summary>
        NameOnly = 0x1000
    }
}
