using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// An assignment held back by the decompilation context until it can be written into the
    /// active statement block.
    /// </summary>
    internal class GhostAssignment
    {
        public GhostAssignment(ISettableExpression settable, Expression value, MsilFrameInfo frameInfo)
        {
            this.Settable = settable;
            this.Value = value;
            this.FrameInfo = frameInfo;
        }

        public ISettableExpression Settable { get; private set; }

        public Expression Value { get; private set; }

        public MsilFrameInfo FrameInfo { get; private set; }
    }
}
