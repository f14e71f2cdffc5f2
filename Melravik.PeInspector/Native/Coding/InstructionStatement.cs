using System;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.Mirror.Ia32;

namespace Melravik.PeInspector.Native.Coding
{
	/// <summary>
	/// An instruction the decompiler has no handler for, kept as it is with its operands'
	/// current values, such as "inc eaxParam".
	/// </summary>
	public class InstructionStatement : Statement
	{
		public InstructionStatement(Ia32Instruction instruction, Expression[] arguments)
		{
			this.Instruction = instruction;
			this.Arguments = arguments;
		}

		public Ia32Instruction Instruction { get; private set; }

		public Expression[] Arguments { get; private set; }

		public override string ToString()
		{
			var mnemonic = this.Instruction.OpCode.Mnemonic.ToString();
			return this.Arguments.Length == 0 ? mnemonic : mnemonic + " " + String.Join<Expression>(", ", this.Arguments);
		}

		/// <summary>
		/// Performs no checks.
		/// </summary>
		protected override void ValidateCore(CodingContext context)
		{
			return;
		}
	}
}
