using System;
using Melravik.Mirror.Ia32;

namespace Melravik.PeInspector.Native
{
	/// <summary>
	/// Wraps the error a handler raised while decompiling one instruction; the message names the
	/// instruction's address and mnemonic, for example "Cannot decompile pop at 0x00401000".
	/// </summary>
	public class DecompilationException : Exception
	{
		public DecompilationException(Ia32Instruction instruction, Exception innerException)
			: base(String.Format("Cannot decompile {0} at 0x{1:X8}", instruction.OpCode.Mnemonic, instruction.Offset), innerException)
		{
			this.Instruction = instruction;
		}

		public Ia32Instruction Instruction { get; private set; }
	}
}
