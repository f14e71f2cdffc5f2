namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A switch instruction: a jump table that falls through to the next instruction when the
    /// selector is out of its range, so it is always conditional.
    /// </summary>
    internal class MsilSwitch : MsilTransition
    {
        public MsilSwitch(int sourceOffset, MsilBranchTarget[] targetOffsets)
            : base(sourceOffset, true)
        {
            this.TargetOffsets = targetOffsets;
        }

        /// <summary>
        /// The targets by selector value, the first for 0.
        /// </summary>
        public MsilBranchTarget[] TargetOffsets { get; private set; }
    }
}
