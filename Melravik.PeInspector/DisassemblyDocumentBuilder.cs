using System;
using System.Linq;
using Melravik.Lexical.Coding;
using Melravik.Mirror.Ia32;
using Melravik.Mirror.PeFormat;
using Melravik.PeInspector.Native;
using Melravik.PeInspector.Reflection;

namespace Melravik.PeInspector
{
	/// <summary>
	/// Writes the two code documents of a native procedure: its IA-32 listing (Disassembly) and
	/// its decompiled statements (Source).
	/// </summary>
	internal static class DisassemblyDocumentBuilder
	{
		/// <summary>
		/// One line per instruction and an empty line between blocks; a line holds the address,
		/// the bytes, the mnemonic and the operands, such as
		/// "65E01000  8B 44 24 04  mov eax, dword ptr [esp+0x4]". A jump or call target, or an
		/// import slot read through an absolute address, is a reference to the export or import
		/// there (named in a comment after the operands) or else to the procedure at the target.
		/// A null procedure (a method without native code) writes nothing.
		/// </summary>
		public static void BuildDisassemblyDocument(NativeProcedureInfo procedure, ICodeWriter writer)
		{
			if (procedure == null)
				return;

			Ia32Disassembly disassembly = procedure.Disassemble();
			var metrics = new DisassemblyDocumentMetrics();
			metrics.BytesWidth = disassembly.Instructions.Max(i => 3 * i.Length - 1);
			metrics.InstructionWidth = disassembly.Instructions.Max(i => i.ToString().Length);

			for (int block = 0; block < disassembly.Blocks.Count; block++)
			{
				if (block > 0)
					writer.WriteLineBreak();

				foreach (Ia32Instruction instruction in disassembly.Blocks[block].Instructions)
				{
					WriteInstruction(procedure.Module, instruction, metrics, writer);
					writer.WriteLineBreak();
				}
			}
		}

		private static void WriteInstruction(PeModule module, Ia32Instruction instruction, DisassemblyDocumentMetrics metrics, ICodeWriter writer)
		{
			writer.WriteText(instruction.Offset.ToString("X8") + "  ");
			writer.WriteText(String.Join(" ", instruction.Bytes.Select(b => b.ToString("X2"))).PadRight(metrics.BytesWidth + 2));
			writer.WriteText(instruction.OpCode.Mnemonic.ToString(), CodeTextType.Keyword);

			SymbolicReference symbol = null;
			for (int i = 0; i < instruction.Operands.Length; i++)
			{
				writer.WriteText(i == 0 ? " " : ", ");
				Operand operand = instruction.Operands[i];
				object target = GetTarget(module, operand);
				if (target != null)
					writer.WriteMemberReference(target, operand.ToString());
				else
					writer.WriteText(operand.ToString());
				symbol = target as SymbolicReference ?? symbol;
			}

			if (symbol != null)
			{
				writer.WriteText(new String(' ', metrics.InstructionWidth - instruction.ToString().Length + 2));
				writer.WriteText("; " + (symbol.ModuleName == null ? symbol.SymbolName : symbol.ModuleName + "!" + symbol.SymbolName), CodeTextType.Comment);
			}
		}

		/// <summary>
		/// The export or import recorded at the address an operand points to, else for a jump or
		/// call target the procedure there; null for other operands and addresses outside the
		/// module's sections.
		/// </summary>
		private static object GetTarget(PeModule module, Operand operand)
		{
			var jumpTarget = operand as JumpTarget;
			if (jumpTarget != null)
			{
				uint rva = module.AbsoluteToRva(jumpTarget.TargetOffset);
				return (object)module.LookupSymbolicReference(rva) ?? module.GetProcedureAtRva(rva);
			}

			var indirect = operand as IndirectOperand;
			var address = indirect?.BaseOperand as ImmediateOperand;
			if (address != null)
				return module.LookupSymbolicReference(module.AbsoluteToRva(address.Value + indirect.Displacement));

			return null;
		}

		/// <summary>
		/// Each statement of the procedure's decompilation on a line of its own, as its text.
		/// </summary>
		public static void BuildSourceDocument(NativeProcedureInfo procedure, ICodeWriter writer)
		{
			foreach (Statement statement in NativeDecompiler.Decompile(procedure).Statements)
			{
				writer.WriteText(statement.ToString());
				writer.WriteLineBreak();
			}
		}
	}
}
