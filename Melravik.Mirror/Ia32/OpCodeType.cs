namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Describes the class of instruction this opcode is meant to execute.
    /// </summary>
    public enum OpCodeType
    {
        /// <summary>
        /// Unknown is zero, so prefix groups 1 to 4 take the contiguous values 1 to 4.
        /// </summary>
        Unknown,
        PrefixGroup1,
        PrefixGroup2,
        PrefixGroup3,
        PrefixGroup4,
        Memory,
        Arithmetic,
        Logical,
        Stack,
        ErrorHandling,
        IO,
        Flow,
        Test,
        Conversion,
        Fpu,
        Control,
        Vmx,
        Other
    }
}
