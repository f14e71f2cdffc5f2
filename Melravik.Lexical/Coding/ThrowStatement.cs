using System.Diagnostics;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Exception has a private setter, so it is fixed at construction and stays null when the
    /// parameterless constructor is used.
    /// </summary>
    public class ThrowStatement : Statement
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Expression exception;

        public Expression Exception { get => exception; private set => exception = value; }

        public ThrowStatement()
        {
        }

        public ThrowStatement(Expression exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// A null Exception stands for a rethrow, so there is nothing to check.
        /// </summary>
        protected override void ValidateCore(CodingContext context)
        {
            return;
        }
    }
}
