using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents a lambda whose body is a single expression.
    /// </summary>
    public class LambdaExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LambdaExpression"/> class.
        /// </summary>
        /// <param name="body">The expression the lambda returns.</param>
        /// <param name="parameters">The parameters of the lambda.</param>
        public LambdaExpression(Expression body, TypedVariable[] parameters)
        {
            ArgumentValidation.CheckNullArgument("body", body);
            ArgumentValidation.CheckNullArgument("parameters", parameters);

            Body = body;
            Parameters = new ReadOnlyCollection<TypedVariable>(parameters);
        }

        /// <summary>
        /// Gets the expression the lambda returns.
        /// </summary>
        public Expression Body { get; private set; }

        /// <summary>
        /// Gets the parameters of the lambda.
        /// </summary>
        public IList<TypedVariable> Parameters { get; private set; }

        /// <summary>
        /// A lambda produces a delegate rather than a value, so it cannot be evaluated.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            throw new NotSupportedException();
        }
    }
}
