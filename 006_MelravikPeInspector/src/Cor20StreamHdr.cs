using System;

namespace Melravik.PeInspector
{
	public struct Cor20StreamHdr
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
