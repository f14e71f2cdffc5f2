using System.Collections.Generic;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Keeps what a document builder writes as runs, for a code view: text runs by kind,
    /// references with their targets, line breaks and the indentation (four spaces a level).
    /// </summary>
    internal class CodeRunWriter : CodeWriterBase
    {
        private readonly List<CodeRun> _runs = new List<CodeRun>();

        public IList<CodeRun> Runs
        {
            get { return _runs; }
        }

        protected override void WriteRun(string text, CodeTextType type, object target)
        {
            _runs.Add(new CodeRun(text, type, target));
        }

        protected override void WriteLine()
        {
            _runs.Add(new CodeRun("\n", CodeTextType.Normal, null));
        }
    }
}
