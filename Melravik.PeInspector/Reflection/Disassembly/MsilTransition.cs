namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A transfer of control by the branch or switch instruction at <see cref="SourceOffset"/>.
    /// The decompiler's pre-pass records one for each such instruction; the flow analyzers look
    /// them up by offset.
    /// </summary>
    internal abstract class MsilTransition
    {
        protected MsilTransition(int sourceOffset, bool isConditional)
        {
            this.SourceOffset = sourceOffset;
            this.IsConditional = isConditional;
        }

        /// <summary>
        /// The offset of the branch or switch instruction.
        /// </summary>
        public int SourceOffset { get; private set; }

        /// <summary>
        /// True when control may also fall through to the next instruction.
        /// </summary>
        public bool IsConditional { get; private set; }
    }
}
