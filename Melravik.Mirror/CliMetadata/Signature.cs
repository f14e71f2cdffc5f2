/*
 * Holds a signature blob as a byte array, decodes its variable-length integers, and lists
 * calling-convention and instance bits in SignatureFlags.
 */
using System;

namespace Melravik.Mirror.CliMetadata
{
    public class Signature
    {
        byte[] _data;
        /// <summary>
        /// Reads one compressed unsigned integer at offset and moves offset past it; the top bits
        /// of the first byte choose one, two or four bytes.
        /// </summary>
        static int ReadCompressedInt(byte[] data, ref int offset)
        {
            byte b0 = data[offset++];
            int v = 0;
            if ((b0 & 0x80) == 0x00)
            {
                v = b0;
            }
            else if ((b0 & 0xC0) == 0x80)
            {
                // For example, 0x81 0x02 gives (0x01 << 8) | 0x02 = 258.
                v = ((b0 & 0x3F) << 8) | data[offset++];
            }
            else if ((b0 & 0xE0) == 0xC0)
            {
                v = ((b0 & 0x1F) << 24) | data[offset++] << 16 | data[offset++] << 8 | data[offset++];
            }
            else throw new ArgumentNullException("Invalid integer encoding");
            return v;
        }
        public byte[] Data
        {
            get { return _data; }
            private set { _data = value; }
        }
        /// <summary>
        /// For parsed signatures, which keep their parts instead of the blob; Data stays null.
        /// </summary>
        protected Signature()
        {
        }
        public Signature(byte[] data)
        {
            // Rejecting null keeps Data non-null for every signature built from bytes.
            if (data == null) throw new ArgumentNullException("data");
            this.Data = data;
        }
    }
    /// <summary>
    /// Values 0x1 to 0x5 share bits, so they act as a number in the low nibble; 0x10, 0x20 and 0x40
    /// are single bits.
    /// </summary>
    [Flags]
    public enum SignatureFlags
    {
        Default = 0x0,
        C = 0x1,
        StdCall = 0x2,
        ThisCall = 0x3,
        FastCall = 0x4,
        VarArg = 0x5,
        Generic = 0x10,
        HasThis = 0x20,
        ExplicitThis = 0x40
    }
}
