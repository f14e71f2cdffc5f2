using System.Linq;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// One decoded instruction: its bytes, address, prefixes, opcode and operands.
    /// </summary>
    public class Ia32Instruction
    {
        public Ia32Instruction(byte[] bytes, long offset, int length, Prefixes prefixes, OpCode opCode, Operand[] operands)
        {
            this.Bytes = bytes;
            this.Offset = offset;
            this.Length = length;
            this.Prefixes = prefixes;
            this.OpCode = opCode;
            this.Operands = operands;
        }

        /// <summary>
        /// The instruction's bytes, prefixes included.
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// The instruction's address.
        /// </summary>
        public long Offset { get; private set; }

        public int Length { get; private set; }

        public Prefixes Prefixes { get; private set; }

        public OpCode OpCode { get; private set; }

        public Operand[] Operands { get; private set; }

        /// <summary>
        /// Intel syntax, such as "mov eax, dword ptr [ebp+0x8]".
        /// </summary>
        public override string ToString()
        {
            var mnemonic = OpCode.Mnemonic.ToString();
            return Operands.Length == 0 ? mnemonic : mnemonic + " " + string.Join(", ", Operands.Select(o => o.ToString()));
        }
    }
}
