namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A branch to one target: br, leave and the conditional branches, in their short and long
    /// forms.
    /// </summary>
    internal class MsilBranch : MsilTransition
    {
        public MsilBranch(int sourceOffset, int targetOffset, bool isConditional)
            : base(sourceOffset, isConditional)
        {
            this.TargetOffset = targetOffset;
        }

        public int TargetOffset { get; private set; }
    }
}
