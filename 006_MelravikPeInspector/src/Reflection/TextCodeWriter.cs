using System;
using System.IO;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Writes code as plain text to a <see cref="TextWriter"/>, for saving, export and tests:
    /// text kinds are dropped and member references are written as their text. Each indentation
    /// level is four spaces.
    /// </summary>
    public class TextCodeWriter : ICodeWriter
    {
        private readonly TextWriter _writer;
        private int _indentLevel;
        private bool _isAtLineStart = true;

        public TextCodeWriter(TextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            _writer = writer;
        }

        public void WriteText(string text)
        {
            WriteText(text, CodeTextType.Normal);
        }

        public void WriteText(string text, CodeTextType type)
        {
            if (String.IsNullOrEmpty(text))
                return;
            EnsureIndent();
            _writer.Write(text);
        }

        public void WriteMemberReference(object member, string text)
        {
            WriteText(text, CodeTextType.Normal);
        }

        public void WriteMemberReference(object member, string text, CodeTextType type)
        {
            WriteText(text, type);
        }

        public void WriteLineBreak()
        {
            _writer.WriteLine();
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
            _writer.Write(new String(' ', 4 * _indentLevel));
            _isAtLineStart = false;
        }
    }
}
