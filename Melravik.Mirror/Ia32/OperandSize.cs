namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Describes the size of operands of certain IA-32 instructions, or as
    /// part of operand types.
    /// </summary>
    public enum OperandSize
    {
        /// <summary>
        /// Values are byte counts: Bytes6 is 6 bytes and Float80 is 10. DQword and Float128 share
        /// 16.
        /// </summary>
        Byte = 1,
        Word = 2,
        Dword = 4,
        Qword = 8,
        DQword = 16,
        Bytes6 = 6,
        Float80 = 10,
        Float128 = 16
    }
}
