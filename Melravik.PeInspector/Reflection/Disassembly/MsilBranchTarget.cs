namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// The operand of a branch instruction: the absolute IL offset it jumps to. A struct, so that
    /// the MSIL view can tell a boxed target apart with "as MsilBranchTarget?".
    /// </summary>
    internal struct MsilBranchTarget
    {
        public MsilBranchTarget(int targetOffset)
            : this()
        {
            this.TargetOffset = targetOffset;
        }

        public int TargetOffset { get; private set; }

        /// <summary>
        /// The offset as four uppercase hex digits, e.g. "001A", the form of the MSIL view's
        /// "L_001A" labels.
        /// </summary>
        public override string ToString()
        {
            return TargetOffset.ToString("X4");
        }
    }
}
