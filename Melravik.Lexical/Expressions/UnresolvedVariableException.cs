using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Carries the unresolved name. Like UnsupportedExpressionException, it derives from
    /// ApplicationException.
    /// </summary>
    public class UnresolvedVariableException : ApplicationException
    {
        /// <summary>
        /// Gets the variable name used in the expression that could not be resolved.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string VariableName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnresolvedVariableException"/> class.
        /// </summary>
        /// <param name="variableName">The name of the variable that could not be resolved.</param>
        /// <exception cref="ArgumentNullException"><paramref name="variableName"/> is null.</exception>
        public UnresolvedVariableException(string variableName) : base("Cannot resolve a reference to a variable within the local scope")
        {
            // The check runs after the base constructor, so the message is fixed regardless of the
            // name.
            if (variableName == null) throw new ArgumentNullException("variableName");

            VariableName = variableName;
        }
    }
}
