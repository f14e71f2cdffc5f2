using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The base of the expressions that work on a single operand.
    /// </summary>
    public abstract class UnaryExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the UnaryExpression type.
        /// </summary>
        /// <param name="operand">The operand of the expression.</param>
        /// <exception cref="ArgumentNullException"><paramref name="operand"/> is null.</exception>
        protected UnaryExpression(Expression operand)
        {
            if (operand == null) throw new ArgumentNullException("operand");

            Operand = operand;
        }

        /// <summary>
        /// Gets the operand of the expression.
        /// </summary>
        public Expression Operand { get; private set; }
    }
}
