using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Allocates memory of a size on the stack (stackalloc) and has its address.
    /// </summary>
    public class LocalAllocExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalAllocExpression"/> class.
        /// </summary>
        /// <param name="size">The size of the allocated memory, in bytes.</param>
        public LocalAllocExpression(Expression size)
        {
            ArgumentValidation.CheckNullArgument("size", size);

            Size = size;
        }

        /// <summary>
        /// Gets the size of the allocated memory, in bytes.
        /// </summary>
        public Expression Size { get; private set; }

        /// <summary>
        /// Stack memory is not available to an evaluation.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            return string.Format("stackalloc({0})", Size);
        }
    }
}
