using System;
using System.Collections.Generic;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Creates an array from its elements, the arguments of the expression.
    /// </summary>
    public class NewImplicitArrayExpression : ParameterizedExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewImplicitArrayExpression"/> class.
        /// </summary>
        /// <param name="elementType">The type of the array elements.</param>
        /// <param name="elements">The elements of the array, in order.</param>
        public NewImplicitArrayExpression(Type elementType, IList<Expression> elements)
            : base(elements)
        {
            ArgumentValidation.CheckNullArgument("elementType", elementType);

            ElementType = elementType;
        }

        /// <summary>
        /// Gets the type of the array elements.
        /// </summary>
        public Type ElementType { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult[] elements = EvaluateArguments(context);
            Type arrayType = ElementType.MakeArrayType();

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(arrayType);

            Array array = Array.CreateInstance(ElementType, elements.Length);

            for (int i = 0; i < elements.Length; i++)
            {
                array.SetValue(elements[i].Value, i);
            }

            return new ExpressionResult(arrayType, array);
        }
    }
}
