using System;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents a constant value expression of the Double type.
    /// </summary>
    public class DoubleConstantExpression : ConstantExpression<double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleConstantExpression"/> class.
        /// </summary>
        /// <param name="value">The value of the constant.</param>
        public DoubleConstantExpression(double value)
            : base(value)
        {
        }

        public override Type Compile(ExpressionCompileContext context)
        {
            context.ILGenerator.Emit(OpCodes.Ldc_R8, TypedValue);

            return typeof(double);
        }
    }
}
