using System.Reflection.Emit;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// One MSIL instruction of a method body, as <see cref="MsilDecompiler.GetMsilInstructions"/>
    /// reads it. A prefix (tail., volatile., constrained. ...) is an instruction of its own.
    /// </summary>
    internal class Instruction
    {
        public Instruction(int offset, int nextOffset, OpCode opCode, object operand)
        {
            this.Offset = offset;
            this.NextOffset = nextOffset;
            this.OpCode = opCode;
            this.Operand = operand;
        }

        /// <summary>
        /// The offset of the instruction's first byte in the IL.
        /// </summary>
        public int Offset { get; private set; }

        /// <summary>
        /// The offset just past the instruction, where the next one starts.
        /// </summary>
        public int NextOffset { get; private set; }

        public OpCode OpCode { get; private set; }

        /// <summary>
        /// By the opcode's operand type: null for none; a boxed <see cref="MsilBranchTarget"/> for
        /// a branch, an array of them for switch; byte for a short variable index, int for a long
        /// one; sbyte, int, long, float or double for a number; the string; the resolved Type,
        /// MethodBase, FieldInfo or MemberInfo (the int token when it does not resolve); the
        /// signature's bytes.
        /// </summary>
        public object Operand { get; private set; }
    }
}
