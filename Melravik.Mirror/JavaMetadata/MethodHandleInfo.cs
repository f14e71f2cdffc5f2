/*
 * Holds a method handle constant: a reference kind plus a short index, both shown in the debugger.
 */
using System.Diagnostics;

namespace Melravik.Mirror.JavaMetadata
{
    [DebuggerDisplay("Kind = {ReferenceKind}, Index = {ReferenceIndex}")]
    internal class MethodHandleInfo : Constant
    {
        public ReferenceKind ReferenceKind { get; private set; }

        public short ReferenceIndex { get; private set; }
    }
}
