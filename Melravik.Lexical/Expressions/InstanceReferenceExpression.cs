using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Refers to the instance a method runs on (this).
    /// </summary>
    public class InstanceReferenceExpression : Expression
    {
        /// <summary>
        /// Evaluates to the instance the evaluation runs against, if it has one.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            if (context.Instance == null) throw new NotSupportedException();

            return context.Instance;
        }
    }
}
