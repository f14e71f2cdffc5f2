using System;
using System.Text;

namespace Melravik.Mirror.CliMetadata.Tables {
	public class ConstantRow : MetadataRow {
		/// <summary>
		/// The constant's type: an element type from Boolean to String, or Class for null.
		/// </summary>
		[ConstantField(typeof(byte))]
		public SignatureElementType Type { get; set; }
		/// <summary>
		/// Type is one byte followed by this padding byte, giving a two-byte column.
		/// </summary>
		public byte TypePadding { get; set; }
		[CodedIndex(CodedIndexType.HasConstant)]
		public CodedIndex Parent { get; set; }
		[ConstBlob]
		public BlobRef Value { get; set; }

		/// <summary>
		/// Decodes the value as its Type says: primitives little-endian, strings as UTF-16 (an
		/// empty or null blob is the empty string), Class as the null reference.
		/// </summary>
		public object ToValue(MetadataContainer container) {
			byte[] data = container.GetBlob(Value) ?? new byte[0];
			switch (Type) {
				case SignatureElementType.Boolean: return data[0] != 0;
				case SignatureElementType.Char: return BitConverter.ToChar(data, 0);
				case SignatureElementType.SByte: return (sbyte)data[0];
				case SignatureElementType.Byte: return data[0];
				case SignatureElementType.Int16: return BitConverter.ToInt16(data, 0);
				case SignatureElementType.UInt16: return BitConverter.ToUInt16(data, 0);
				case SignatureElementType.Int32: return BitConverter.ToInt32(data, 0);
				case SignatureElementType.UInt32: return BitConverter.ToUInt32(data, 0);
				case SignatureElementType.Int64: return BitConverter.ToInt64(data, 0);
				case SignatureElementType.UInt64: return BitConverter.ToUInt64(data, 0);
				case SignatureElementType.Single: return BitConverter.ToSingle(data, 0);
				case SignatureElementType.Double: return BitConverter.ToDouble(data, 0);
				case SignatureElementType.String: return Encoding.Unicode.GetString(data);
				case SignatureElementType.Class: return null;
				default: throw new BadImageFormatException("Invalid constant type " + Type);
			}
		}
	}
}
