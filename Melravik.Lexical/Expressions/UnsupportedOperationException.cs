using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The operator and the attempted operand types are kept for error reporting. Types may be
    /// empty but never null.
    /// </summary>
    public class UnsupportedOperationException : Exception
    {
        /// <summary>
        /// Gets the operator used in the expression that cannot be found in the scope.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ExpressionOperator Operator { get; private set; }

        /// <summary>
        /// Gets the ordered collection of types to be used as the arguments which could not find an appropriate overload.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Type[] Types { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedOperationException"/> class.
        /// </summary>
        /// <param name="operator">An expression operator that makes up the operator expression being invoked.</param>
        public UnsupportedOperationException(ExpressionOperator @operator, params Type[] types)
            : base("No implementation found for the operator matching the arguments")
        {
            if (@operator == null) throw new ArgumentNullException("operator");
            if (types == null) throw new ArgumentNullException("types");

            Operator = @operator;
            Types = types;
        }
    }
}
