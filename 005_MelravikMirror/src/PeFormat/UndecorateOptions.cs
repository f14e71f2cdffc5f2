using System;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Defines options for the UnDecorateSymbol method.
    /// </summary>
    [Flags]
    public enum UndecorateOptions
    {
        /// <summary>
        /// Only one option is defined, valued 0x1000.
        /// </summary>
        NameOnly = 0x1000
    }
}
