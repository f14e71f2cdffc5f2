using System;
using System.IO;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Writes code as plain text to a <see cref="TextWriter"/>, for saving, export and tests:
    /// text kinds are dropped and member references are written as their text. Each indentation
    /// level is four spaces.
    /// </summary>
    public class TextCodeWriter : CodeWriterBase
    {
        private readonly TextWriter _writer;

        public TextCodeWriter(TextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            _writer = writer;
        }

        protected override void WriteRun(string text, CodeTextType type, object target)
        {
            _writer.Write(text);
        }

        protected override void WriteLine()
        {
            _writer.WriteLine();
        }
    }
}
