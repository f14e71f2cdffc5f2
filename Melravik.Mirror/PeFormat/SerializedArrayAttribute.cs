using System;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Marks a string or array property that <see cref="StructSerializer"/> reads, and says how its
    /// length is found.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SerializedArrayAttribute : Attribute
    {
        public SerializedArrayAttribute(ArrayLengthEncoding lengthEncoding, string lengthMember = null)
        {
            this.LengthEncoding = lengthEncoding;
            this.LengthMember = lengthMember;
        }

        public ArrayLengthEncoding LengthEncoding { get; private set; }

        /// <summary>
        /// The property that holds the element count, for <see cref="ArrayLengthEncoding.ElementPrefixField"/>.
        /// </summary>
        public string LengthMember { get; private set; }
    }
}
