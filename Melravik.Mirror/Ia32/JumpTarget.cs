namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// The destination of a direct jump, call or loop, as an absolute address.
    /// </summary>
    public class JumpTarget : Operand
    {
        public JumpTarget(long instructionAddress, long target)
            : base(OperandSize.Dword)
        {
            this.InstructionOffset = instructionAddress;
            this.TargetOffset = target;
        }

        /// <summary>
        /// The address of the instruction that jumps.
        /// </summary>
        public long InstructionOffset { get; private set; }

        public long TargetOffset { get; private set; }

        /// <summary>
        /// The target in hex without a prefix, the form the decompiler's labels take.
        /// </summary>
        public override string ToString()
        {
            return TargetOffset.ToString("X");
        }
    }
}
