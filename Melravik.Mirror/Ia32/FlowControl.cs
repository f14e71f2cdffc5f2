namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Identifies the type of control an instruction can exert over the instruction
    /// flow of a set of IA-32 machine code.  Also indicates whether a function
    /// has been called or returns from an earlier call.
    /// </summary>
    public enum FlowControl
    {
        /// <summary>
        /// Normal is zero. It is the default for instructions that fall through to the next one.
        /// </summary>
        Normal,
        Jump,
        ConditionalJump,
        Call,
        Return,
        Loop
    }
}
