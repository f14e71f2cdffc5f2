/*
 * Holds an int constant, shown by its Value in the debugger.
 */
using System.Diagnostics;

namespace Melravik.Mirror.JavaMetadata
{
    [DebuggerDisplay("Value = {Value}")]
    internal class IntegerInfo : Constant
    {
        public int Value { get; private set; }
    }
}
