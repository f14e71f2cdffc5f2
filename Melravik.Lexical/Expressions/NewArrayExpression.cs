using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Creates an array of a given length without initializing its elements.
    /// </summary>
    public class NewArrayExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewArrayExpression"/> class.
        /// </summary>
        /// <param name="elementType">The type of the array elements.</param>
        /// <param name="length">The length of the array.</param>
        public NewArrayExpression(Type elementType, Expression length)
        {
            ArgumentValidation.CheckNullArgument("elementType", elementType);
            ArgumentValidation.CheckNullArgument("length", length);

            ElementType = elementType;
            Length = length;
        }

        /// <summary>
        /// Gets the type of the array elements.
        /// </summary>
        public Type ElementType { get; private set; }

        /// <summary>
        /// Gets the length of the array.
        /// </summary>
        public Expression Length { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult length = context.ExecuteSubexpression(Length);
            Type arrayType = ElementType.MakeArrayType();

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(arrayType);

            return new ExpressionResult(arrayType, Array.CreateInstance(ElementType, Convert.ToInt32(length.Value)));
        }
    }
}
