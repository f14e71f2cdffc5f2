using System;
using System.Text;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Reads the values of a signature or custom attribute blob in order: little-endian
    /// primitives, compressed integers (ECMA-335 II.23.2) and serialized strings (II.23.3).
    /// Reading past the end throws <see cref="MalformedSignatureException"/>.
    /// </summary>
    internal class BitReader
    {
        public BitReader(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.Data = data;
        }

        public byte[] Data { get; private set; }

        /// <summary>
        /// Gets the offset of the next byte to read.
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// Gets a value indicating whether every byte has been read.
        /// </summary>
        public bool AtEnd
        {
            get { return this.Position >= this.Data.Length; }
        }

        private int Take(int count)
        {
            if (count > this.Data.Length - this.Position)
                throw new MalformedSignatureException(this.Data, this.Position);
            int start = this.Position;
            this.Position += count;
            return start;
        }

        /// <summary>
        /// Returns the next byte without reading it.
        /// </summary>
        public byte PeekByte()
        {
            if (this.AtEnd) throw new MalformedSignatureException(this.Data, this.Position);
            return this.Data[this.Position];
        }

        public byte ReadByte() { return this.Data[Take(1)]; }
        public sbyte ReadSByte() { return (sbyte)this.Data[Take(1)]; }
        public short ReadInt16() { return BitConverter.ToInt16(this.Data, Take(2)); }
        public ushort ReadUInt16() { return BitConverter.ToUInt16(this.Data, Take(2)); }
        public int ReadInt32() { return BitConverter.ToInt32(this.Data, Take(4)); }
        public uint ReadUInt32() { return BitConverter.ToUInt32(this.Data, Take(4)); }
        public long ReadInt64() { return BitConverter.ToInt64(this.Data, Take(8)); }
        public ulong ReadUInt64() { return BitConverter.ToUInt64(this.Data, Take(8)); }
        public float ReadSingle() { return BitConverter.ToSingle(this.Data, Take(4)); }
        public double ReadDouble() { return BitConverter.ToDouble(this.Data, Take(8)); }

        /// <summary>
        /// Reads an unsigned compressed integer: one byte below 0x80, two bytes (10xxxxxx) below
        /// 0x4000, else four bytes (110xxxxx). For example, 0x81 0x02 gives 0x102.
        /// </summary>
        public int ReadCompressedUInt32()
        {
            byte b0 = ReadByte();
            if ((b0 & 0x80) == 0)
                return b0;
            if ((b0 & 0xC0) == 0x80)
                return (b0 & 0x3F) << 8 | ReadByte();
            if ((b0 & 0xE0) == 0xC0)
                return (b0 & 0x1F) << 24 | ReadByte() << 16 | ReadByte() << 8 | ReadByte();
            throw new MalformedSignatureException(this.Data, this.Position - 1);
        }

        /// <summary>
        /// Reads a signed compressed integer, whose sign bit is rotated into bit 0 of the value
        /// (array lower bounds).
        /// </summary>
        public int ReadCompressedInt32()
        {
            int start = this.Position;
            int raw = ReadCompressedUInt32();
            int bits = (this.Position - start) switch { 1 => 7, 2 => 14, _ => 29 };
            int value = raw >> 1;
            return (raw & 1) == 0 ? value : value - (1 << (bits - 1));
        }

        /// <summary>
        /// Reads a TypeDefOrRefOrSpecEncoded value (II.23.2.8) and returns it as a token: the low
        /// two bits pick TypeDef, TypeRef or TypeSpec, the rest is the row.
        /// </summary>
        public int ReadTypeDefOrRefOrSpecToken()
        {
            int coded = ReadCompressedUInt32();
            var index = CodedIndex.FromRawValue(coded, CodedIndexType.TypeDefOrRef);
            return index.Token;
        }

        /// <summary>
        /// Reads a SerString: a compressed length and that many UTF-8 bytes; a single 0xFF byte
        /// stands for a null string.
        /// </summary>
        public string ReadSerString()
        {
            if (PeekByte() == 0xFF)
            {
                ReadByte();
                return null;
            }
            int length = ReadCompressedUInt32();
            return Encoding.UTF8.GetString(this.Data, Take(length), length);
        }
    }
}
