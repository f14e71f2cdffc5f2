using System;
using System.Collections.Generic;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Keeps what a document builder writes as runs, for a code view: text runs by kind,
    /// references with their targets, line breaks and the indentation (four spaces a level).
    /// </summary>
    internal class CodeRunWriter : ICodeWriter
    {
        private readonly List<CodeRun> _runs = new List<CodeRun>();
        private int _indentLevel;
        private bool _isAtLineStart = true;

        public IList<CodeRun> Runs
        {
            get { return _runs; }
        }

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
            _runs.Add(new CodeRun("\n", CodeTextType.Normal, null));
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
                _runs.Add(new CodeRun(new String(' ', 4 * _indentLevel), CodeTextType.Normal, null));
            _isAtLineStart = false;
        }

        private void Write(string text, CodeTextType type, object target)
        {
            if (String.IsNullOrEmpty(text))
                return;
            EnsureIndent();
            _runs.Add(new CodeRun(text, type, target));
        }
    }
}
