using System;
using System.Collections.Generic;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Applies a bound function to arguments. The argument list is kept as passed.
    /// </summary>
    public class BoundFunctionCallExpression : ParameterizedExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoundFunctionCallExpression"/> class.
        /// </summary>
        /// <param name="function">The function to call.</param>
        /// <param name="arguments">The arguments of the call.</param>
        public BoundFunctionCallExpression(ExpressionFunction function, IList<Expression> arguments)
            : base(arguments)
        {
            ArgumentValidation.CheckNullArgument("function", function);

            BoundFunction = function;
        }

        /// <summary>
        /// Gets the function called by the expression.
        /// </summary>
        public ExpressionFunction BoundFunction { get; private set; }

        /// <summary>
        /// Gets the function called by the expression; the same object as BoundFunction, under the
        /// name the decompiler's templates read.
        /// </summary>
        public ExpressionFunction Function
        {
            get
            {
                return BoundFunction;
            }
        }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            return BoundFunction.Invoke(context, Arguments);
        }

        public override Type Compile(ExpressionCompileContext context)
        {
            return BoundFunction.Compile(context, Arguments);
        }

        public override string ToString()
        {
            return BoundFunction.Name + base.ToString();
        }
    }
}
