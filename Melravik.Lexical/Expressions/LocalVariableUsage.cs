namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Specifies what a method's local variable is used for.
    /// </summary>
    public enum LocalVariableUsage
    {
        /// <summary>
        /// An ordinary local variable.
        /// </summary>
        None,

        /// <summary>
        /// The local variable stands for a parameter (for example of a lambda), so it is not
        /// declared.
        /// </summary>
        Parameter
    }
}
