using System.Collections.Generic;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// The opcode tables of 32-bit (IA-32) code: the shared tables plus the one-byte opcodes that
    /// 64-bit mode drops or reuses.
    /// </summary>
    public class Ia32OpCodeLookup : IaOpCodeLookup
    {
        public static readonly Ia32OpCodeLookup Instance = new Ia32OpCodeLookup();

        private Ia32OpCodeLookup()
        {
        }

        protected override void DefineSimpleOpCodes(List<OpCode> opCodes)
        {
            base.DefineSimpleOpCodes(opCodes);
            opCodes.AddRange(new OpCode[] {
                // INC/DEC (Registers); 64-bit mode takes these bytes as REX prefixes.
                new OpCode(0x40, 1, OpCodeForm.RegCode, Mnemonic.inc, OperandType.RegisterRangeRZ),
                new OpCode(0x48, 1, OpCodeForm.RegCode, Mnemonic.dec, OperandType.RegisterRangeRZ),

                // PUSH/POP (Segment Registers)
                new OpCode(0x06, 1, OpCodeForm.Normal, Mnemonic.push, OperandType.ES),
                new OpCode(0x07, 1, OpCodeForm.Normal, Mnemonic.pop, OperandType.ES),
                new OpCode(0x0e, 1, OpCodeForm.Normal, Mnemonic.push, OperandType.CS),
                new OpCode(0x16, 1, OpCodeForm.Normal, Mnemonic.push, OperandType.SS),
                new OpCode(0x17, 1, OpCodeForm.Normal, Mnemonic.pop, OperandType.SS),
                new OpCode(0x1e, 1, OpCodeForm.Normal, Mnemonic.push, OperandType.DS),
                new OpCode(0x1f, 1, OpCodeForm.Normal, Mnemonic.pop, OperandType.DS) });
        }
    }
}
