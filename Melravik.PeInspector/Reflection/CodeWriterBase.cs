using System;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The indentation shared by the code writers (four spaces a level, written before the first
    /// text of a line); a writer says only where a run of text and a line break go.
    /// </summary>
    public abstract class CodeWriterBase : ICodeWriter
    {
        private int _indentLevel;
        private bool _isAtLineStart = true;

        public void WriteText(string text)
        {
            WriteText(text, CodeTextType.Normal);
        }

        public void WriteText(string text, CodeTextType type)
        {
            Write(text, type, null);
        }

        public void WriteMemberReference(object member, string text)
        {
            Write(text, CodeTextType.Normal, member);
        }

        public void WriteMemberReference(object member, string text, CodeTextType type)
        {
            Write(text, type, member);
        }

        public void WriteLineBreak()
        {
            WriteLine();
            _isAtLineStart = true;
        }

        public void Indent()
        {
            _indentLevel++;
        }

        public void Outdent()
        {
            _indentLevel--;
        }

        public void EnsureIndent()
        {
            if (!_isAtLineStart)
                return;
            if (_indentLevel > 0)
                WriteRun(new String(' ', 4 * _indentLevel), CodeTextType.Normal, null);
            _isAtLineStart = false;
        }

        /// <summary>
        /// Writes a non-empty run of text; <paramref name="target"/> is the member it refers to,
        /// or null.
        /// </summary>
        protected abstract void WriteRun(string text, CodeTextType type, object target);

        protected abstract void WriteLine();

        private void Write(string text, CodeTextType type, object target)
        {
            if (String.IsNullOrEmpty(text))
                return;
            EnsureIndent();
            WriteRun(text, type, target);
        }
    }
}
