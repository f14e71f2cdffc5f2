using System;
using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
	/// <summary>
	/// One stream header of the metadata root (ECMA-335 II.24.2.2). A class, so that a missing
	/// stream can be null.
	/// </summary>
	[Description("Metadata stream header")]
	public class Cor20StreamHdr : PeHeaderStruct
	{
		public const string MetadataStreamName = "#~";
		public const string StringStreamName = "#Strings";
		public const string UserStringStreamName = "#US";
		public const string GuidStreamName = "#GUID";
		public const string BlobStreamName = "#Blob";

		#region ToString()

		public override string ToString()
		{
			return String.Format("{0} @ 0x{1:X8}, Length=0x{2:X8}", Name, Offset, Size);
		}
		#endregion

		public int Offset { get; private set; }
		public int Size { get; private set; }

		[SerializedArray(ArrayLengthEncoding.ZeroTerminated)]
		public string Name { get; private set; }
		/// <summary>
		/// Pads the name plus its terminating zero to a four-byte boundary: "#~" needs 1 byte,
		/// "#Strings" 3, "#US" 0, since the outer modulo turns 4 into 0.
		/// </summary>
		public int NamePaddingLength { get { return (4 - ((Name.Length + 1) % 4)) % 4; } }
		[SerializedArray(ArrayLengthEncoding.ElementPrefixField, "NamePaddingLength")]
		public byte[] NamePadding { get; private set; }
	}
}
