namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Specifies how a <see cref="MethodCallFunction"/> calls its method.
    /// </summary>
    public enum MethodCallFunctionBehavior
    {
        /// <summary>
        /// Instance methods are called with virtual dispatch.
        /// </summary>
        Default,

        /// <summary>
        /// The method is called as bound, without virtual dispatch (as a base call is).
        /// </summary>
        NonVirtual
    }
}
