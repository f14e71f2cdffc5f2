/*
 * Holds a double constant, shown by its Value in the debugger.
 */
using System.Diagnostics;

namespace Melravik.Mirror.JavaMetadata
{
    [DebuggerDisplay("Value = {Value}")]
    internal class DoubleInfo : Constant
    {
        public double Value { get; private set; }
    }
}
