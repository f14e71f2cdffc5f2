namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// The IL range a statement was decompiled from, the end excluded.
    /// </summary>
    internal class MsilFrameInfo
    {
        public MsilFrameInfo(int startOffset, int endOffset)
        {
            this.StartOffset = startOffset;
            this.EndOffset = endOffset;
        }

        public int StartOffset { get; private set; }

        public int EndOffset { get; private set; }
    }
}
