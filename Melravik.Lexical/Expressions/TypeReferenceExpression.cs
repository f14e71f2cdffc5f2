using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Refers to a type, as the receiver of a static member or the operand of typeof.
    /// </summary>
    public class TypeReferenceExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeReferenceExpression"/> class.
        /// </summary>
        /// <param name="type">The referenced type.</param>
        public TypeReferenceExpression(Type type)
        {
            ArgumentValidation.CheckNullArgument("type", type);

            Type = type;
        }

        /// <summary>
        /// Gets the referenced type.
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// A type is not a value.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            throw new NotSupportedException();
        }
    }
}
