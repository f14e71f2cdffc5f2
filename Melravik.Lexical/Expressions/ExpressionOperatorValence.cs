namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Specifies how many operands an operator takes and where it stands.
    /// </summary>
    public enum ExpressionOperatorValence
    {
        /// <summary>
        /// One operand, the operator before it.
        /// </summary>
        UnaryPrefix,

        /// <summary>
        /// Two operands, the operator between them.
        /// </summary>
        Binary
    }
}
