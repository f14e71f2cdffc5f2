/*
 * Holds a long constant, shown by its Value in the debugger.
 */
using System.Diagnostics;

namespace Melravik.Mirror.JavaMetadata
{
    [DebuggerDisplay("Value = {Value}")]
    internal class LongInfo : Constant
    {
        public long Value { get; private set; }
    }
}
