using System;
using System.Diagnostics;
using System.Globalization;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The base of the expressions that stand for a fixed value.
    /// </summary>
    public abstract class ConstantExpression : Expression
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ConstantExpression _zeroDouble;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ConstantExpression _oneDouble;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ConstantExpression _zeroInt;

        /// <summary>
        /// ExpressionOperator's static constructor reads these constants, so this one must not
        /// touch ExpressionOperator, or the cycle leaves the operator identities null.
        /// </summary>
        static ConstantExpression()
        {
            ZeroDouble = new DoubleConstantExpression(0.0);
            OneDouble = new DoubleConstantExpression(1.0);
            ZeroInt = new IntegerConstantExpression(0);
        }

        /// <summary>
        /// Initializes a new instance of the ConstantExpression type.
        /// </summary>
        protected ConstantExpression()
        { }

        /// <summary>
        /// Gets the double constant 0.
        /// </summary>
        public static ConstantExpression ZeroDouble
        {
            get => _zeroDouble;
            private set => _zeroDouble = value;
        }

        /// <summary>
        /// Gets the double constant 1.
        /// </summary>
        public static ConstantExpression OneDouble
        {
            get => _oneDouble;
            private set => _oneDouble = value;
        }

        /// <summary>
        /// Gets the integer constant 0.
        /// </summary>
        public static ConstantExpression ZeroInt
        {
            get => _zeroInt;
            private set => _zeroInt = value;
        }

        /// <summary>
        /// Gets the value represented by this expression.
        /// </summary>
        public abstract object Value { get; }

        /// <summary>
        /// Creates the constant kind that fits the value: the null constant, the two Boolean
        /// singletons, integer, double and string constants, otherwise a ConstantExpression of
        /// the value's runtime type.
        /// </summary>
        /// <param name="value">The value of the constant.</param>
        public static ConstantExpression FromValue(object value)
        {
            if (value == null) return NullConstantExpression.Instance;
            if (value is bool) return BooleanConstantExpression.FromBool((bool)value);
            if (value is int) return new IntegerConstantExpression((int)value);
            if (value is double) return new DoubleConstantExpression((double)value);
            if (value is string) return new StringConstantExpression((string)value);

            Type constantType = typeof(ConstantExpression<>).MakeGenericType(value.GetType());

            return (ConstantExpression)Activator.CreateInstance(constantType, value);
        }

        /// <summary>
        /// A primitive value becomes a constant of the primitive target type; for bool that is
        /// one of the two singletons, so 0 gives False and any other number True. A value that
        /// does not fit the target type keeps this constant.
        /// </summary>
        public override Expression CoerceTo(Type targetType)
        {
            object value = Value;

            if (value == null || value.GetType() == targetType || !value.GetType().IsPrimitive || !targetType.IsPrimitive)
            {
                return base.CoerceTo(targetType);
            }

            try
            {
                return FromValue(Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture));
            }
            catch (OverflowException)
            {
                return this;
            }
            catch (InvalidCastException)
            {
                return this;
            }
        }
    }
}
