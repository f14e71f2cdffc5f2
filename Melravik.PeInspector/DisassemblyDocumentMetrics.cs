/*
 * Holds two widths, one for a bytes column and one for an instruction column. Any caller can read
 * them, but only code in this assembly can set them.
 */
using System.Diagnostics;

namespace Melravik.PeInspector
{
	public struct DisassemblyDocumentMetrics
	{
		#region BytesWidth field.

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		int bytesWidth;

		#endregion

		#region InstructionWidth field.

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		int instructionWidth;

		#endregion

		#region BytesWidth property.

		public int BytesWidth
		{
			get { return bytesWidth; }
			// Because this is a struct, setting a width on a copy leaves the original value
			// unchanged.
			internal set { bytesWidth = value; }
		}

		#endregion

		#region InstructionWidth property.

		public int InstructionWidth
		{
			get { return instructionWidth; }
			internal set { instructionWidth = value; }
		}

		#endregion
	}
}
