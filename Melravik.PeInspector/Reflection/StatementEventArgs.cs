using System;
using Melravik.Lexical.Coding;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The statement a code document builder is writing.
    /// </summary>
    internal class StatementEventArgs : EventArgs
    {
        public StatementEventArgs(Statement statement)
        {
            this.Statement = statement;
        }

        public Statement Statement { get; private set; }
    }
}
