using System.Collections.Generic;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// A run of instructions that control enters only at the top and leaves only at the bottom.
    /// </summary>
    public class Ia32DisassemblyBlock : Ia32DisassemblyBase
    {
        private readonly IList<Ia32Instruction> instructions;

        public Ia32DisassemblyBlock(long baseAddress, int length, IList<Ia32Instruction> instructions)
            : base(baseAddress, length)
        {
            this.instructions = instructions;
        }

        public override IEnumerable<Ia32Instruction> Instructions
        {
            get { return instructions; }
        }

        public override bool ContainsAddress(long address)
        {
            return address >= BaseAddress && address < BaseAddress + Length;
        }

        /// <summary>
        /// True when control can run on past the last instruction: it does not jump away or
        /// return, or it may not (a call, a conditional jump, a loop).
        /// </summary>
        public bool HasFallthrough
        {
            get
            {
                if (instructions.Count == 0)
                    return false;

                var flow = LastFlow;
                return flow == FlowControl.Normal || flow == FlowControl.Call || flow == FlowControl.ConditionalJump || flow == FlowControl.Loop;
            }
        }

        /// <summary>
        /// True when the last instruction jumps to an address given in the instruction.
        /// </summary>
        public bool HasFinalJump
        {
            get { return FinalJumpTarget != null; }
        }

        /// <summary>
        /// The address the last instruction jumps to, or 0.
        /// </summary>
        public long FinalJumpAddress
        {
            get
            {
                var target = FinalJumpTarget;
                return target != null ? target.TargetOffset : 0;
            }
        }

        private FlowControl LastFlow
        {
            get { return instructions[instructions.Count - 1].OpCode.Mnemonic.FlowControl; }
        }

        private JumpTarget FinalJumpTarget
        {
            get
            {
                if (instructions.Count == 0)
                    return null;

                var flow = LastFlow;
                var operands = instructions[instructions.Count - 1].Operands;
                var jumps = flow == FlowControl.Jump || flow == FlowControl.ConditionalJump || flow == FlowControl.Loop;
                return jumps && operands.Length == 1 ? operands[0] as JumpTarget : null;
            }
        }
    }
}
