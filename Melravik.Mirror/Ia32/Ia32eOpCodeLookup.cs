using System.Collections.Generic;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// The opcode tables of 64-bit (IA-32e) code: the shared tables with the REX prefixes and
    /// MOVSXD, less the opcodes that are invalid in 64-bit mode.
    /// </summary>
    public class Ia32eOpCodeLookup : IaOpCodeLookup
    {
        public static readonly Ia32eOpCodeLookup Instance = new Ia32eOpCodeLookup();

        private Ia32eOpCodeLookup()
        {
        }

        /// <summary>
        /// Adds the REX prefixes 0x40 to 0x4F, whose low four bits are the W, R, X and B flags.
        /// </summary>
        protected override void DefinePrefixes(IDictionary<int, Prefixes> prefixTable)
        {
            base.DefinePrefixes(prefixTable);
            for (var rex = 0x40; rex <= 0x4f; rex++)
                prefixTable[rex] = (Prefixes)((rex & 0xf) << (int)Prefixes.RexShift);
        }

        protected override void DefineSimpleOpCodes(List<OpCode> opCodes)
        {
            base.DefineSimpleOpCodes(opCodes);
            // MOVSXD sign-extends a doubleword; 0x63 is ARPL in 32-bit code.
            opCodes.Add(new OpCode(0x63, 1, OpCodeForm.ModRM, Mnemonic.movsxd, OperandType.Gv, OperandType.Ed));
        }

        protected override void DefineExtendedOpCodeGroups(List<ExtendedOpCodeGroup> groups)
        {
            base.DefineExtendedOpCodeGroups(groups);
            // 0x82, the byte-sized duplicate of 0x80, is invalid in 64-bit mode.
            foreach (var group in groups)
                group.OperandTypesByOpCode.Remove(0x82);
        }
    }
}
