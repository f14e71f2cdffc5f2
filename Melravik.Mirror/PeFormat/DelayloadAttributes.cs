using System;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Describes how the fields in a delay-load descriptor are to be interpreted.
    /// </summary>
    [Flags()]
    public enum DelayloadAttributes
    {
        /// <summary>
        /// All addresses described in a descriptor's fields are actually relative
        /// virtual addresses rather than absolute virtual addresses.
        /// </summary>
        Rva = 1
    }
}
