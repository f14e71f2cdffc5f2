using System;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents the null reference. There is a single instance, so it compares by reference.
    /// </summary>
    public class NullConstantExpression : ConstantExpression
    {
        static NullConstantExpression()
        {
            Instance = new NullConstantExpression();
        }

        private NullConstantExpression()
        { }

        /// <summary>
        /// Gets the only instance of the null constant.
        /// </summary>
        public static NullConstantExpression Instance { get; private set; }

        /// <summary>
        /// Gets null.
        /// </summary>
        public override object Value
        {
            get
            {
                return null;
            }
        }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            return new ExpressionResult(typeof(object), null);
        }

        public override Type Compile(ExpressionCompileContext context)
        {
            context.ILGenerator.Emit(OpCodes.Ldnull);

            return typeof(object);
        }

        public override string ToString()
        {
            return "null";
        }
    }
}
