using System;

namespace Melravik.Lexical.Expressions
{
    public class StringConstantExpression : ConstantExpression<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringConstantExpression"/> class.
        /// </summary>
        /// <param name="value">The value of the constant.</param>
        public StringConstantExpression(string value)
            : base(value)
        {
        }

        /// <summary>
        /// Compiles the expression bytecode within the specified context.
        /// </summary>
        /// <param name="context">The context object.</param>
        /// <returns>
        /// A .NET type that represents the type of the resulting expression.
        /// </returns>
        public override Type Compile(ExpressionCompileContext context)
        {
            // The string is embedded as a literal in the generated IL, so the value is fixed at
            // compile time.
            context.ILGenerator.Emit(System.Reflection.Emit.OpCodes.Ldstr, TypedValue);

            return typeof(string);
        }
    }
}
