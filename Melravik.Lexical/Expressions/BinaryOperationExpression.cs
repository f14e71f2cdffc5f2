using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Applies an operator to two operands. Without a method, the operator method is looked up on
    /// the operand types and then on the executor's operator implementations.
    /// </summary>
    public class BinaryOperationExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryOperationExpression"/> class.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <param name="operator">The operator to apply.</param>
        /// <param name="method">The method implementing the operator, or null to look it up.</param>
        public BinaryOperationExpression(Expression left, Expression right, ExpressionOperator @operator, MethodInfo method)
            : base(left, right)
        {
            ArgumentValidation.CheckNullArgument("operator", @operator);

            Operator = @operator;
            Method = method;
        }

        /// <summary>
        /// Gets the operator applied to the operands.
        /// </summary>
        public ExpressionOperator Operator { get; private set; }

        /// <summary>
        /// Gets the method implementing the operator, or null if it is looked up when executed.
        /// </summary>
        public MethodInfo Method { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult left = context.ExecuteSubexpression(Left);
            ExpressionResult right = context.ExecuteSubexpression(Right);
            Conversion leftConversion;
            Conversion rightConversion;
            MethodInfo method = DetermineMethod(context, left.ResultType, right.ResultType, out leftConversion, out rightConversion);

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(method.ReturnType);

            object leftValue = leftConversion == null ? left.Value : leftConversion.Convert(left.Value);
            object rightValue = rightConversion == null ? right.Value : rightConversion.Convert(right.Value);

            return new ExpressionResult(method.ReturnType, method.Invoke(null, new[] { leftValue, rightValue }));
        }

        public override Type Compile(ExpressionCompileContext context)
        {
            Type leftType = context.ExecuteSubexpression(Left);
            Type rightType = context.ExecuteSubexpression(Right);
            Conversion leftConversion;
            Conversion rightConversion;
            MethodInfo method = DetermineMethod(context, leftType, rightType, out leftConversion, out rightConversion);

            if (leftConversion != null)
            {
                // The right operand is already on the stack, so it is set aside while the left
                // one is converted.
                var right = context.GetTempVariable(rightType);

                right.EmitStore(context);
                context.ILGenerator.Emit(OpCodes.Call, leftConversion.Method);
                right.EmitLoadValue(context);
            }

            if (rightConversion != null) context.ILGenerator.Emit(OpCodes.Call, rightConversion.Method);

            context.ILGenerator.Emit(OpCodes.Call, method);

            return method.ReturnType;
        }

        /// <summary>
        /// A comparison inverts to the opposite comparison, so !(a &lt; b) gives a &gt;= b and
        /// !(a == b) gives a != b; any other operation is negated.
        /// </summary>
        public override Expression Invert()
        {
            if (Operator.Category == ExpressionOperatorCategory.Relational || Operator.Category == ExpressionOperatorCategory.Equality)
            {
                return new BinaryOperationExpression(Left, Right, Operator.InverseOperator, null);
            }

            return base.Invert();
        }

        public override bool Equals(object obj)
        {
            var other = obj as BinaryOperationExpression;

            return other != null && Operator.Equals(other.Operator) && Left.Equals(other.Left) && Right.Equals(other.Right);
        }

        public override int GetHashCode()
        {
            return Operator.GetHashCode() ^ Left.GetHashCode() ^ Right.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("({0} {1} {2})", Left, Operator, Right);
        }

        private MethodInfo DetermineMethod<TResult>(ExpressionExecutorContext<TResult> context, Type leftType, Type rightType,
            out Conversion leftConversion, out Conversion rightConversion)
        {
            leftConversion = null;
            rightConversion = null;

            MethodInfo method = Method ?? context.FindOperatorMethod(leftType, rightType, Operator.MethodName, out leftConversion, out rightConversion);

            if (method == null) throw new UnsupportedOperationException(Operator, leftType, rightType);

            return method;
        }
    }
}
