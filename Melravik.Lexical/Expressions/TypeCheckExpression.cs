using System;
using System.Diagnostics;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    public class TypeCheckExpression : UnaryExpression
    {
        /// <summary>
        /// Gets the expected type reference used by the expression.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Type Type { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeCheckExpression"/> class.
        /// </summary>
        /// <param name="operand">A base expression.</param>
        /// <param name="type">The expected type to check.</param>
        /// <exception cref="ArgumentNullException"><paramref name="operand"/> is null; or <paramref name="type"/> is null.</exception>
        public TypeCheckExpression(Expression operand, Type type) : base(operand)
        {
            if (type == null) throw new ArgumentNullException("type");

            Type = type;
        }

        /// <summary>
        /// Executes the expression within the specified context.
        /// </summary>
        /// <param name="context">A context object.</param>
        /// <returns>
        /// A result of the operation.
        /// </returns>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            var operandResult = context.ExecuteSubexpression(Operand);

            // The check uses the operand's static result type, not the runtime type of its value.
            var isMatch = Type.IsAssignableFrom(operandResult.ResultType);

            return new ExpressionResult(typeof(bool), isMatch);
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
            // The emitted branch consumes the operand value and pushes 1 if it is a non-null
            // instance of the expected type and 0 otherwise, giving an int used as bool.
            var operandType = context.ExecuteSubexpression(Operand);
            if (operandType.IsValueType) context.ILGenerator.Emit(OpCodes.Box, operandType);
            context.ILGenerator.Emit(OpCodes.Isinst, Type);

            var failedTest = context.ILGenerator.DefineLabel();
            var completed = context.ILGenerator.DefineLabel();

            // The short branch forms fit because only one or two instructions lie between each
            // branch and its label.
            context.ILGenerator.Emit(OpCodes.Brfalse_S, failedTest);
            context.ILGenerator.Emit(OpCodes.Ldc_I4_1);
            context.ILGenerator.Emit(OpCodes.Br_S, completed);
            context.ILGenerator.MarkLabel(failedTest);
            context.ILGenerator.Emit(OpCodes.Ldc_I4_0);
            context.ILGenerator.MarkLabel(completed);

            return typeof(bool);
        }
    }
}
