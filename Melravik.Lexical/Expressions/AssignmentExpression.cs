using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Assigns the right operand to the left one and has the assigned value.
    /// </summary>
    public class AssignmentExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssignmentExpression"/> class.
        /// </summary>
        /// <param name="left">The assigned target.</param>
        /// <param name="right">The assigned value.</param>
        public AssignmentExpression(Expression left, Expression right)
            : base(left, right)
        {
        }

        /// <summary>
        /// Evaluation does not change storage, so an assignment cannot be evaluated.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            throw new NotSupportedException();
        }
    }
}
