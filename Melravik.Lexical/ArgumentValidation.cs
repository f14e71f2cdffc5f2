using System;

namespace Melravik.Lexical
{
    /// <summary>
    /// Argument checks shared by the expression and code model types.
    /// </summary>
    internal static class ArgumentValidation
    {
        /// <summary>
        /// Throws an ArgumentNullException naming the argument when its value is null.
        /// </summary>
        /// <param name="argumentName">The name of the checked argument.</param>
        /// <param name="value">The value of the checked argument.</param>
        public static void CheckNullArgument(string argumentName, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
