/*
 * Describes one field entry: access flags, name and descriptor indexes, and an array of attribute
 * records.
 */
using Melravik.Mirror.CliMetadata;

namespace Melravik.Mirror.JavaMetadata
{
    internal class FieldInfoStruct
    {
        public JavaAccessFlags AccessFlags { get; private set; }

        public short NameIndex { get; private set; }

        public short DescriptorIndex { get; private set; }

        public short AttributeCount { get; private set; }

        /// <summary>
        /// The serialization attribute names AttributeCount as the field that gives this array's
        /// length.
        /// </summary>
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, "AttributeCount")]
        public JavaAttributeInfo[] Attributes { get; private set; }
    }
}
