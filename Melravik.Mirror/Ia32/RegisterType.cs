namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Describes the type of a processor register.
    /// </summary>
    public enum RegisterType
    {
        /// <summary>
        /// Values start at 1, and their order matches the register kinds in OperandType shifted
        /// right by eight.
        /// </summary>
        GeneralPurpose = 1,
        Segment,
        Mmx,
        Simd,
        Control,
        Debug,
        Fpu,
        Performance,
        TestData
    }
}
