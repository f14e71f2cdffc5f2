using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Applies a prefix operator to an operand. Without a method, the operator method is looked up
    /// on the operand type and then on the executor's operator implementations.
    /// </summary>
    public class UnaryOperationExpression : UnaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnaryOperationExpression"/> class.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="operator">The operator to apply.</param>
        /// <param name="method">The method implementing the operator, or null to look it up.</param>
        public UnaryOperationExpression(Expression operand, ExpressionOperator @operator, MethodInfo method)
            : base(operand)
        {
            ArgumentValidation.CheckNullArgument("operator", @operator);

            Operator = @operator;
            Method = method;
        }

        /// <summary>
        /// Gets the operator applied to the operand.
        /// </summary>
        public ExpressionOperator Operator { get; private set; }

        /// <summary>
        /// Gets the method implementing the operator, or null if it is looked up when executed.
        /// </summary>
        public MethodInfo Method { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult operand = context.ExecuteSubexpression(Operand);
            Conversion conversion;
            MethodInfo method = DetermineMethod(context, operand.ResultType, out conversion);

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(method.ReturnType);

            object value = conversion == null ? operand.Value : conversion.Convert(operand.Value);

            return new ExpressionResult(method.ReturnType, method.Invoke(null, new[] { value }));
        }

        public override Type Compile(ExpressionCompileContext context)
        {
            Type operandType = context.ExecuteSubexpression(Operand);
            Conversion conversion;
            MethodInfo method = DetermineMethod(context, operandType, out conversion);

            if (conversion != null) context.ILGenerator.Emit(OpCodes.Call, conversion.Method);

            context.ILGenerator.Emit(OpCodes.Call, method);

            return method.ReturnType;
        }

        /// <summary>
        /// The complement of a logical not is its operand.
        /// </summary>
        public override Expression Invert()
        {
            return Operator.Equals(ExpressionOperator.LogicalNot) ? Operand : base.Invert();
        }

        public override bool Equals(object obj)
        {
            var other = obj as UnaryOperationExpression;

            return other != null && Operator.Equals(other.Operator) && Operand.Equals(other.Operand);
        }

        public override int GetHashCode()
        {
            return Operator.GetHashCode() ^ Operand.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}{1}", Operator, Operand);
        }

        private MethodInfo DetermineMethod<TResult>(ExpressionExecutorContext<TResult> context, Type operandType, out Conversion conversion)
        {
            conversion = null;

            MethodInfo method = Method ?? context.FindOperatorMethod(operandType, Operator.MethodName, out conversion);

            if (method == null) throw new UnsupportedOperationException(Operator, operandType);

            return method;
        }
    }
}
