namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The kind of operation an operator performs.
    /// </summary>
    public enum ExpressionOperatorCategory
    {
        /// <summary>
        /// Arithmetic, such as + or *.
        /// </summary>
        Arithmetic,

        /// <summary>
        /// Logical, such as ! or &amp;&amp;.
        /// </summary>
        Logical,

        /// <summary>
        /// Bitwise, such as &amp; or &lt;&lt;.
        /// </summary>
        Bitwise,

        /// <summary>
        /// Ordering comparisons, such as &lt; or &gt;=.
        /// </summary>
        Relational,

        /// <summary>
        /// Equality comparisons, == and !=.
        /// </summary>
        Equality
    }
}
