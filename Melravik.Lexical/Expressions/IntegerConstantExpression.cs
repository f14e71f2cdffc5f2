using System;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents a constant value expression of the Int32 type.
    /// </summary>
    public class IntegerConstantExpression : ConstantExpression<int>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerConstantExpression"/> class.
        /// </summary>
        /// <param name="value">The value of the constant.</param>
        public IntegerConstantExpression(int value)
            : base(value)
        {
        }

        public override Type Compile(ExpressionCompileContext context)
        {
            context.ILGenerator.Emit(OpCodes.Ldc_I4, TypedValue);

            return typeof(int);
        }
    }
}
