using System;
using System.Reflection;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Refers to a method itself, as the target of a delegate.
    /// </summary>
    public class MethodReferenceExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MethodReferenceExpression"/> class.
        /// </summary>
        /// <param name="method">The referenced method.</param>
        public MethodReferenceExpression(MethodInfo method)
        {
            ArgumentValidation.CheckNullArgument("method", method);

            Method = method;
        }

        /// <summary>
        /// Gets the referenced method.
        /// </summary>
        public MethodInfo Method { get; private set; }

        /// <summary>
        /// A method reference only makes sense within the delegate construction that uses it.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            throw new NotSupportedException();
        }
    }
}
