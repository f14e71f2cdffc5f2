using System;
using System.Collections.Generic;
using System.Reflection;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Base of the builders that write a code document (MSIL, C#) through an
    /// <see cref="ICodeWriter"/>. A builder that writes method bodies as statements raises the
    /// method-body and statement events around them, so that a listener can map the text to IL
    /// offsets.
    /// </summary>
    internal abstract class CodeDocumentBuilder
    {
        /// <param name="writer">Receives the text; required.</param>
        /// <param name="memberContext">The member the document is written for, against which
        /// references are named; null for a whole assembly.</param>
        /// <param name="disassemblerDelegate">Gives the decompilation of a method, for builders
        /// that write bodies as statements; the MSIL builder reads IL itself and needs none.</param>
        protected CodeDocumentBuilder(ICodeWriter writer, MemberInfo memberContext, Func<MethodBase, MethodDecompilation> disassemblerDelegate)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            this.Writer = writer;
            this.MemberContext = memberContext;
            this.DisassemblerDelegate = disassemblerDelegate;
        }

        public ICodeWriter Writer { get; private set; }

        public MemberInfo MemberContext { get; private set; }

        public Func<MethodBase, MethodDecompilation> DisassemblerDelegate { get; private set; }

        public event EventHandler<MethodBodyEventArgs> MethodBodyStart;

        public event EventHandler<MethodBodyEventArgs> MethodBodyEnd;

        public event EventHandler<StatementEventArgs> StatementStart;

        /// <summary>
        /// Raised after the header of a statement with a body (the condition of an if or a loop),
        /// before the body.
        /// </summary>
        public event EventHandler<StatementEventArgs> StatementHeaderEnd;

        public event EventHandler<StatementEventArgs> StatementEnd;

        protected void OnMethodBodyStart(MethodBodyEventArgs e)
        {
            MethodBodyStart?.Invoke(this, e);
        }

        protected void OnMethodBodyEnd(MethodBodyEventArgs e)
        {
            MethodBodyEnd?.Invoke(this, e);
        }

        protected void OnStatementStart(StatementEventArgs e)
        {
            StatementStart?.Invoke(this, e);
        }

        protected void OnStatementHeaderEnd(StatementEventArgs e)
        {
            StatementHeaderEnd?.Invoke(this, e);
        }

        protected void OnStatementEnd(StatementEventArgs e)
        {
            StatementEnd?.Invoke(this, e);
        }

        public void WriteText(string text)
        {
            this.Writer.WriteText(text, CodeTextType.Normal);
        }

        public void WriteKeywordText(string text)
        {
            this.Writer.WriteText(text, CodeTextType.Keyword);
        }

        public void WriteKeywordWithTrailingSpace(string keyword)
        {
            WriteKeywordText(keyword);
            WriteText(" ");
        }

        /// <summary>
        /// Each keyword is followed by a space; no keywords write nothing.
        /// </summary>
        public void WriteKeywordsWithTrailingSpace(params string[] keywords)
        {
            WriteKeywordsWithTrailingSpace((IEnumerable<string>)keywords);
        }

        public void WriteKeywordsWithTrailingSpace(IEnumerable<string> keywords)
        {
            foreach (var keyword in keywords)
                WriteKeywordWithTrailingSpace(keyword);
        }
    }
}
