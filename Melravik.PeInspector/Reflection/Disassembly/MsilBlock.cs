namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A basic block: the instructions from one block start up to the next one, the end excluded.
    /// </summary>
    internal class MsilBlock
    {
        public MsilBlock(int startOffset, int endOffset)
        {
            this.StartOffset = startOffset;
            this.EndOffset = endOffset;
        }

        public int StartOffset { get; private set; }

        public int EndOffset { get; private set; }
    }
}
