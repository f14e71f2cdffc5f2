using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Reads, or as an assignment target writes, the memory at an address (*address).
    /// </summary>
    public class IndirectExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndirectExpression"/> class.
        /// </summary>
        /// <param name="address">The address of the memory.</param>
        public IndirectExpression(Expression address)
        {
            ArgumentValidation.CheckNullArgument("address", address);

            Address = address;
        }

        /// <summary>
        /// Gets the address of the memory.
        /// </summary>
        public Expression Address { get; private set; }

        /// <summary>
        /// Native memory is not available to an evaluation.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            return string.Format("*({0})", Address);
        }
    }
}
