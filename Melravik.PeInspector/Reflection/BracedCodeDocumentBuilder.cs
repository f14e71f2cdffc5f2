using System;
using System.Reflection;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A code document builder for languages whose blocks are enclosed in braces, each brace on a
    /// line of its own and the block's content indented.
    /// </summary>
    internal abstract class BracedCodeDocumentBuilder : CodeDocumentBuilder
    {
        protected BracedCodeDocumentBuilder(ICodeWriter writer, MemberInfo memberContext, Func<MethodBase, MethodDecompilation> disassemblerDelegate)
            : base(writer, memberContext, disassemblerDelegate)
        {
        }

        /// <summary>
        /// Ends the current line, writes "{" on a line of its own and indents what follows.
        /// </summary>
        public void OpenBlock()
        {
            this.Writer.WriteLineBreak();
            this.Writer.WriteText("{", CodeTextType.Operator);
            this.Writer.Indent();
            this.Writer.WriteLineBreak();
        }

        /// <summary>
        /// Outdents and writes "}" on the current line, which must be empty, then ends it.
        /// </summary>
        public void CloseBlock()
        {
            this.Writer.Outdent();
            this.Writer.WriteText("}", CodeTextType.Operator);
            this.Writer.WriteLineBreak();
        }
    }
}
