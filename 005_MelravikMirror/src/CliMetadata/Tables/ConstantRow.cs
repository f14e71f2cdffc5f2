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
	}
}
