namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// The conditions of Jcc, SETcc and CMOVcc, valued as their encoding's low four bits.
    /// </summary>
    public enum StatusCondition
    {
        Overflow,
        NotOverflow,
        Below,
        AboveOrEqual,
        Equal,
        NotEqual,
        BelowOrEqual,
        Above,
        Sign,
        NotSign,
        ParityEven,
        ParityOdd,
        Less,
        GreaterOrEqual,
        LessOrEqual,
        Greater
    }
}
