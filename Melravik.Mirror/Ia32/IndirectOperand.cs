namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Memory at a base plus a displacement, such as [ebp-0x4] or [0x402000].
    /// </summary>
    public class IndirectOperand : MemoryOperand
    {
        public IndirectOperand(OperandSize size, Register segment, Operand baseOperand, long displacement)
            : base(size, segment, baseOperand, displacement)
        {
        }
    }
}
