namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The base of the expressions that work on a left and a right operand.
    /// </summary>
    public abstract class BinaryExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the BinaryExpression type.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        protected BinaryExpression(Expression left, Expression right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>
        /// Gets the left operand.
        /// </summary>
        public Expression Left { get; private set; }

        /// <summary>
        /// Gets the right operand.
        /// </summary>
        public Expression Right { get; private set; }
    }
}
