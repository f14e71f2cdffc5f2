using System;
using System.Collections.Generic;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// One catch clause of a try block: the variable holding the caught exception, if the handler
    /// keeps it, and the handler's statements.
    /// </summary>
    public class CatchBlock
    {
        /// <summary>
        /// Initializes a new instance of the CatchBlock type.
        /// </summary>
        /// <param name="exceptionVariable">The variable holding the exception, or null.</param>
        public CatchBlock(LocalVariable exceptionVariable)
        {
            this.ExceptionVariable = exceptionVariable;
            this.Statements = new List<Statement>();
        }

        /// <summary>
        /// Gets the variable holding the exception, or null when the handler does not keep it.
        /// </summary>
        public LocalVariable ExceptionVariable { get; private set; }

        /// <summary>
        /// Gets or sets the type of the exceptions the handler catches, or null when not known; a
        /// handler that does not keep the exception has no variable to tell it.
        /// </summary>
        public Type ExceptionType { get; set; }

        /// <summary>
        /// Gets the statements of the handler.
        /// </summary>
        public List<Statement> Statements { get; private set; }
    }
}
