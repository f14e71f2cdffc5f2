using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents an expression's evaluated result.
    /// </summary>
    public class ExpressionResult
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type _resultType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Object _value;

        /// <summary>
        /// Initializes a new instance of ExpressionResult.
        /// </summary>
        public ExpressionResult(Type resultType, Object result = null)
        {
            // A type is always required; null is allowed only for the value.
            ArgumentValidation.CheckNullArgument("resultType", resultType);

            this.ResultType = resultType;
            this.Value = result;
        }

        /// <summary>
        /// Returns a string for readability.
        /// </summary>
        /// <returns>A string for readability.</returns>
        public override string ToString()
        {
            // Null values print as "<null>", so a result of type Object with a null value is shown
            // as "System.Object: <null>".
            return String.Format("{0}: {1}", this.ResultType, this.Value ?? "<null>");
        }

        /// <summary>
        /// Gets the result type.
        /// </summary>
        public Type ResultType { get { return _resultType; } private set { _resultType = value; } }

        /// <summary>
        /// Gets the result value.
        /// </summary>
        public Object Value { get { return _value; } private set { _value = value; } }
    }
}
