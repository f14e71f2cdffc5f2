/*
 * Holds a float constant, shown by its Value in the debugger.
 */
using System.Diagnostics;

namespace Melravik.Mirror.JavaMetadata
{
    [DebuggerDisplay("Value = {Value}")]
    internal class FloatInfo : Constant
    {
        public float Value { get; private set; }
    }
}
