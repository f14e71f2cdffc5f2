using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Reads file structures into objects. Every property with a setter of any visibility is one
    /// field, read in declaration order: integers little-endian, enums by their underlying type,
    /// nested classes and structs field by field, strings and arrays as their
    /// <see cref="SerializedArrayAttribute"/> says. Get-only properties are not read, so they can
    /// compute values from the fields read before them (array lengths, checks).
    /// </summary>
    public class StructSerializer
    {
        private readonly Encoding encoding;
        private readonly int unitSize;

        /// <summary>
        /// The encoding decodes strings and sets their unit: two bytes for UTF-16, else one. Null
        /// means ASCII.
        /// </summary>
        public StructSerializer(Encoding encoding)
        {
            this.encoding = encoding ?? Encoding.ASCII;
            this.unitSize = this.encoding is UnicodeEncoding ? 2 : 1;
        }

        /// <summary>
        /// Reads one <typeparamref name="T"/> at the stream's position, leaving the position after
        /// it. A stream that ends first throws <see cref="EndOfStreamException"/>.
        /// </summary>
        public T ReadStruct<T>(Stream stream)
        {
            return (T)ReadValue(typeof(T), CreateReader(stream));
        }

        /// <summary>
        /// Reads <paramref name="count"/> consecutive <typeparamref name="T"/> values.
        /// </summary>
        public T[] ReadArray<T>(int count, Stream stream)
        {
            var reader = CreateReader(stream);
            var items = new T[count];
            for (var i = 0; i < count; i++)
                items[i] = (T)ReadValue(typeof(T), reader);
            return items;
        }

        /// <summary>
        /// Reads a string that ends with a zero unit, such as a name an RVA points at.
        /// </summary>
        internal string ReadZeroTerminatedString(Stream stream)
        {
            return ReadString(CreateReader(stream), null);
        }

        private BinaryReader CreateReader(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // The reader is left undisposed, so the caller's stream stays open.
            return new BinaryReader(stream, this.encoding, true);
        }

        private object ReadValue(Type type, BinaryReader reader)
        {
            if (type.IsEnum)
                return Enum.ToObject(type, ReadValue(Enum.GetUnderlyingType(type), reader));

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: return reader.ReadByte();
                case TypeCode.SByte: return reader.ReadSByte();
                case TypeCode.Int16: return reader.ReadInt16();
                case TypeCode.UInt16: return reader.ReadUInt16();
                case TypeCode.Int32: return reader.ReadInt32();
                case TypeCode.UInt32: return reader.ReadUInt32();
                case TypeCode.Int64: return reader.ReadInt64();
                case TypeCode.UInt64: return reader.ReadUInt64();
                case TypeCode.Object:
                    if (!type.IsArray)
                        return ReadObject(type, reader);
                    break;
            }

            throw new NotSupportedException("Cannot read a field of type " + type + " without a SerializedArray attribute");
        }

        private object ReadObject(Type type, BinaryReader reader)
        {
            var target = Activator.CreateInstance(type, true);

            // GetProperties does not promise declaration order; metadata tokens follow it.
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(p => p.MetadataToken);
            foreach (var property in properties)
            {
                if (property.GetSetMethod(true) == null || property.GetIndexParameters().Length > 0)
                    continue;

                var arrayAttribute = property.GetCustomAttribute<SerializedArrayAttribute>();
                var value = arrayAttribute != null
                    ? ReadArrayValue(target, property.PropertyType, arrayAttribute, reader)
                    : ReadValue(property.PropertyType, reader);
                // A struct target is boxed, so the value lands in the box that is returned.
                property.SetValue(target, value);
            }

            return target;
        }

        private object ReadArrayValue(object target, Type type, SerializedArrayAttribute attribute, BinaryReader reader)
        {
            int? count = null;
            if (attribute.LengthEncoding == ArrayLengthEncoding.ElementPrefixField)
            {
                var lengthProperty = target.GetType().GetProperty(attribute.LengthMember,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (lengthProperty == null)
                    throw new InvalidOperationException("No length member " + attribute.LengthMember + " on " + target.GetType());
                count = Convert.ToInt32(lengthProperty.GetValue(target));
            }

            if (type == typeof(string))
                return ReadString(reader, count);

            var elementType = type.GetElementType();
            if (elementType == null)
                throw new NotSupportedException("SerializedArray needs a string or array property, not " + type);

            if (count.HasValue)
            {
                var array = Array.CreateInstance(elementType, count.Value);
                for (var i = 0; i < count.Value; i++)
                    array.SetValue(ReadValue(elementType, reader), i);
                return array;
            }

            // Zero-terminated: elements up to one equal to the type's default value.
            var zero = Activator.CreateInstance(elementType);
            var items = new ArrayList();
            for (var item = ReadValue(elementType, reader); !item.Equals(zero); item = ReadValue(elementType, reader))
                items.Add(item);
            return items.ToArray(elementType);
        }

        private string ReadString(BinaryReader reader, int? units)
        {
            if (units.HasValue)
            {
                var bytes = ReadBytes(reader, units.Value * this.unitSize);
                return this.encoding.GetString(bytes).TrimEnd('\0');
            }

            var buffer = new MemoryStream();
            while (true)
            {
                var unit = ReadBytes(reader, this.unitSize);
                if (unit.All(b => b == 0))
                    break;
                buffer.Write(unit, 0, unit.Length);
            }
            return this.encoding.GetString(buffer.ToArray());
        }

        private static byte[] ReadBytes(BinaryReader reader, int count)
        {
            var bytes = reader.ReadBytes(count);
            if (bytes.Length < count)
                throw new EndOfStreamException();
            return bytes;
        }
    }
}
