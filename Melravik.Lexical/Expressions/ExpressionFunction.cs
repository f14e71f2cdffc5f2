using System;
using System.Collections.Generic;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// A named function that a <see cref="BoundFunctionCallExpression"/> applies to its arguments.
    /// </summary>
    public abstract class ExpressionFunction : Symbol
    {
        /// <summary>
        /// Initializes a new instance of the ExpressionFunction type.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        protected ExpressionFunction(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Evaluates the function on the argument expressions.
        /// </summary>
        /// <param name="context">The evaluation context of the call.</param>
        /// <param name="arguments">The argument expressions of the call.</param>
        /// <returns>The result of the call.</returns>
        public abstract ExpressionResult Invoke(ExpressionEvaluateContext context, IList<Expression> arguments);

        /// <summary>
        /// Emits CIL that applies the function to the argument expressions.
        /// </summary>
        /// <param name="context">The compilation context of the call.</param>
        /// <param name="arguments">The argument expressions of the call.</param>
        /// <returns>The type of the result the CIL leaves on the stack.</returns>
        public abstract Type Compile(ExpressionCompileContext context, IList<Expression> arguments);
    }
}
