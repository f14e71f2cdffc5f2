/*
 * Holds a name-and-type constant as two short indexes, one for the name and one for the
 * descriptor.
 */
using System.Diagnostics;

namespace Melravik.Mirror.JavaMetadata
{
    [DebuggerDisplay("NameIndex = {NameIndex}, DescriptorIndex = {DescriptorIndex}")]
    internal class NameAndTypeInfo : Constant
    {
        public short NameIndex { get; private set; }

        public short DescriptorIndex { get; private set; }
    }
}
