/*
 * Holds a method type constant made of one short descriptor index.
 */
using System.Diagnostics;

namespace Melravik.Mirror.JavaMetadata
{
    [DebuggerDisplay("DescriptorIndex = {DescriptorIndex}")]
    internal class MethodTypeInfo : Constant
    {
        public short DescriptorIndex { get; private set; }
    }
}
