using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// An exception object thrown by an expression executor when an unsupported expression type is encountered.
    /// </summary>
    public class UnsupportedExpressionException : ApplicationException
    {
        /// <summary>
        /// Gets the unsupported expression instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Expression Expression { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedExpressionException"/> class.
        /// </summary>
        /// <param name="expression">The unsupported expression.</param>
        /// <exception cref="ArgumentNullException"><paramref name="expression"/> is null.</exception>
        public UnsupportedExpressionException(Expression expression) : base("The expression is not supported by the executor")
        {
            if (expression == null) throw new ArgumentNullException("expression");

            // The offending instance is kept so handlers can report or inspect it.
            this.Expression = expression;
        }
    }
}
