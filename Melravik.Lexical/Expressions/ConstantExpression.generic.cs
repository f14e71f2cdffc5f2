using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// A constant of the type T. Two constants of the same type are equal when their values are.
    /// </summary>
    public class ConstantExpression<T> : ConstantExpression
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private T _typedValue;

        /// <summary>
        /// Initializes a new instance of the ConstantExpression type with the specified value.
        /// </summary>
        /// <param name="value">The value of the constant.</param>
        public ConstantExpression(T value)
        {
            TypedValue = value;
        }

        /// <summary>
        /// Gets the value of the constant as a T.
        /// </summary>
        public T TypedValue
        {
            get => _typedValue;
            private set => _typedValue = value;
        }

        /// <summary>
        /// Gets the value of the constant.
        /// </summary>
        public override object Value
        {
            get
            {
                return TypedValue;
            }
        }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            return new ExpressionResult(typeof(T), TypedValue);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ConstantExpression<T>;

            return other != null && EqualityComparer<T>.Default.Equals(TypedValue, other.TypedValue);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(TypedValue);
        }

        public override string ToString()
        {
            return Convert.ToString(TypedValue);
        }
    }
}
