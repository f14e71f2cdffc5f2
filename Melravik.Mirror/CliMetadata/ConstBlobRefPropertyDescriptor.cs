/*
 * Turns the value blob of a Constant table row into display text, choosing the decoding from the
 * row's Type column. Strings are quoted, integers are shown in decimal with a fixed-width hex
 * form, and other types fall back to the generic blob rendering.
 */
using System.Text;
using System.ComponentModel;
using System;
using Melravik.Mirror.CliMetadata.Tables;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Custom descriptor for the "Value" column of the Constant table.
    /// This field contains binary data.  The actual format of the data is
    /// determined by the "Type" column of the Constant table.
    /// </summary>
    class ConstBlobRefPropertyDescriptor : FormattedPropertyDescriptor
    {
        //------------------------------------------------------------------------
        //  Constructors
        //------------------------------------------------------------------------

        public ConstBlobRefPropertyDescriptor(MetadataRowPropertyDescriptor baseMetadataDescriptor)
            : base(baseMetadataDescriptor)
        {
        }


        //------------------------------------------------------------------------
        //  Public members
        //------------------------------------------------------------------------

        public override object GetValue(object component)
        {
            ICustomTypeDescriptor ictd = component as ICustomTypeDescriptor;
            // The component must be an ICustomTypeDescriptor whose owner for this descriptor is a
            // ConstantRow, or the cast fails.
            ConstantRow owner = (ConstantRow)ictd.GetPropertyOwner(this);

            BlobRef blobRef = (BlobRef)this.BaseDescriptor.GetValue(owner);
            byte[] data = this.Container.GetBlob(blobRef);
            // A missing blob is shown as the text "<null>" rather than returned as null.
            if (data == null)
                return "<null>";

            string result;
            switch (owner.Type)
            {
                case SignatureElementType.String:
                    // Decoded as UTF-16 little-endian: bytes 41 00 42 00 give AB, shown inside
                    // quotes.
                    result = "\"" + Encoding.Unicode.GetString(data) + "\"";
                    break;
                case SignatureElementType.Boolean:
                    // Only the first byte counts; any non-zero value shows as True.
                    result = (data[0] != 0).ToString();
                    break;
                case SignatureElementType.Char:
                    // The first decoded character is shown with its code in four hex digits, so
                    // 'A' appears as 'A' [0041].
                    char ch = Encoding.UTF8.GetChars(data)[0];
                    result = string.Format("'{0}' [{1:X4}]",
                        ch, (short)ch);
                    break;
                case SignatureElementType.Byte:
                    byte by = data[0];
                    result = string.Format("{0} [0x{0:X2}]", by);
                    break;
                case SignatureElementType.SByte:
                    sbyte sb = (sbyte)data[0];
                    // Hex formatting of a negative sbyte keeps its two's-complement byte, so -1
                    // shows as -1 [0xFF].
                    result = string.Format("{0} [0x{0:X2}]", sb);
                    break;
                case SignatureElementType.Int16:
                    // BitConverter reads from offset 0 in the machine's byte order and needs at
                    // least as many bytes as the type's size; 255 as Int32 shows as 255
                    // [0x000000FF].
                    short s16 = BitConverter.ToInt16(data, 0);
                    result = string.Format("{0} [0x{0:X4}]", s16);
                    break;
                case SignatureElementType.UInt16:
                    ushort u16 = BitConverter.ToUInt16(data, 0);
                    result = string.Format("{0} [0x{0:X4}]", u16);
                    break;
                case SignatureElementType.Int32:
                    int s32 = BitConverter.ToInt32(data, 0);
                    result = string.Format("{0} [0x{0:X8}]", s32);
                    break;
                case SignatureElementType.UInt32:
                    uint u32 = BitConverter.ToUInt32(data, 0);
                    result = string.Format("{0} [0x{0:X8}]", u32);
                    break;
                case SignatureElementType.Int64:
                    long s64 = BitConverter.ToInt64(data, 0);
                    result = string.Format("{0} [0x{0:X16}]", s64);
                    break;
                case SignatureElementType.UInt64:
                    ulong u64 = BitConverter.ToUInt64(data, 0);
                    result = string.Format("{0} [0x{0:X16}]", u64);
                    break;
                default:
                    // Other element types, such as floating-point values, go through the shared
                    // blob rendering.
                    result = BlobRefPropertyDescriptor.BlobToText(data);
                    break;
            }
            return result;
        }


        public override Type PropertyType
        {
            // String, because GetValue returns text on every path.
            get { return SystemTypes.String; }
        }
    }
}
