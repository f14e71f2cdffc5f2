/*
 * Carries a single Ia32Instruction as event data. The constructor rejects null, so Instruction is
 * never null on any instance.
 */
using System;
using System.Diagnostics;
using Melravik.Mirror.Ia32;

namespace Melravik.PeInspector
{
	public class InstructionEventArgs : EventArgs
	{
		#region InstructionEventArgs(Ia32Instruction)

		public InstructionEventArgs (Ia32Instruction instruction)
		{
			if (instruction == null) throw new ArgumentNullException ("instruction");

			Instruction = instruction;
		}

		#endregion

		#region Instruction property.

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		Ia32Instruction instruction;

		public Ia32Instruction Instruction
		{
			get { return instruction; }
			// The setter is private and only the constructor calls it, so the instruction stays
			// fixed after construction.
			private set { instruction = value; }
		}

		#endregion
	}
}
