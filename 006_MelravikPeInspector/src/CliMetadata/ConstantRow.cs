using System;

namespace Melravik.PeInspector.CliMetadata {
	internal class ConstantRow : MetadataRow {
		public byte Type { get; set; }
		/// <summary>
		/// Type is one byte followed by this padding byte, giving a two-byte column.
		/// </summary>
		public byte TypePadding { get; set; }
		[CodedIndex(CodedIndexType.HasConstant)]
		public CodedIndex Parent { get; set; }
		public BlobRef Value { get; set; }
	}
}
