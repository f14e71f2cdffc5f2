using System;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Defines a conditional expression.
    /// </summary>
    public class ConditionalExpression : Expression
    {
        /// <summary>
        /// Gets the condition that determines which value is returned.
        /// </summary>
        /// <value>
        /// A conditional expression.
        /// </value>
        public Expression Condition { get; private set; }

        /// <summary>
        /// Gets the value returned if the condition expression evaluates to true.
        /// </summary>
        /// <value>
        /// The true value.
        /// </value>
        public Expression TrueValue { get; private set; }

        /// <summary>
        /// Gets the value returned if the condition expression evaluates to false.
        /// </summary>
        /// <value>
        /// The false value.
        /// </value>
        public Expression FalseValue { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionalExpression"/> class.
        /// </summary>
        /// <param name="condition">The condition to check.</param>
        /// <param name="trueValue">The value to return if the condition is true.</param>
        /// <param name="falseValue">The value to return if the condition is false.</param>
        public ConditionalExpression(Expression condition, Expression trueValue, Expression falseValue)
        {
            // All three parts are required, so Equals, GetHashCode and ToString can dereference
            // them without null checks.
            if (condition == null) throw new ArgumentNullException("condition");
            if (trueValue == null) throw new ArgumentNullException("trueValue");
            if (falseValue == null) throw new ArgumentNullException("falseValue");

            this.Condition = condition;
            this.TrueValue = trueValue;
            this.FalseValue = falseValue;
        }

        /// <summary>
        /// Returns the expression in a standard notation.
        /// </summary>
        /// <returns>A string representing the block structured expression.</returns>
        public override string ToString()
        {
            // Every part is parenthesized, so nested expressions print without ambiguity about
            // precedence.
            return string.Format("({0}) ? ({1}) : ({2})", this.Condition, this.TrueValue, this.FalseValue);
        }

        /// <summary>
        /// Evaluates the condition, then only the value it selects.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult condition = context.ExecuteSubexpression(this.Condition);

            // Under TypeInfoOnly the condition has no value; the true value's type stands for
            // both.
            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return context.ExecuteSubexpression(this.TrueValue);

            return context.ExecuteSubexpression(Convert.ToBoolean(condition.Value) ? this.TrueValue : this.FalseValue);
        }

        /// <summary>
        /// Emits the condition, a branch to the false value, the true value and a jump past the
        /// false value.
        /// </summary>
        public override Type Compile(ExpressionCompileContext context)
        {
            ILGenerator il = context.ILGenerator;
            var falseValue = il.DefineLabel();
            var end = il.DefineLabel();

            context.ExecuteSubexpression(this.Condition);
            il.Emit(OpCodes.Brfalse, falseValue);
            Type type = context.ExecuteSubexpression(this.TrueValue);
            il.Emit(OpCodes.Br, end);
            il.MarkLabel(falseValue);
            context.ExecuteSubexpression(this.FalseValue);
            il.MarkLabel(end);

            return type;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            ConditionalExpression condExp = obj as ConditionalExpression;
            if (condExp == null)
                return false;

            // Comparison is positional. Swapping the true and false branches gives a different
            // expression even if the condition is also inverted.
            bool equals = this.Condition.Equals(condExp.Condition)
                && this.TrueValue.Equals(condExp.TrueValue)
                && this.FalseValue.Equals(condExp.FalseValue);

            return equals;
        }

        /// <summary>
        /// Gets the hash code for this instance.
        /// </summary>
        /// <returns>
        /// The hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR ignores order, so swapped branches hash alike. That is allowed, because Equals
            // still tells them apart.
            return this.Condition.GetHashCode() ^ this.TrueValue.GetHashCode() ^ this.FalseValue.GetHashCode();
        }

        /// <summary>
        /// Gets a logical complement of this expression.
        /// </summary>
        /// <returns>
        /// A logical complement of this expression.
        /// </returns>
        public override Expression Invert()
        {
            // Inverting c ? a : b gives c ? !a : !b. The condition is kept and each branch is
            // negated, so no rewrite of the condition is needed.
            Expression inverted = new ConditionalExpression(this.Condition, !this.TrueValue, !this.FalseValue);

            return inverted;
        }

        /// <summary>
        /// Coerces the expression to the target type.
        /// </summary>
        /// <param name="targetType">The type to coerce to.</param>
        /// <returns>
        /// The coerced expression.
        /// </returns>
        public override Expression CoerceTo(Type targetType)
        {
            // Both branches are coerced first, so the boolean simplification below sees the
            // coerced forms. For example, a branch that is not yet a constant can become one.
            Expression trueValue = this.TrueValue.CoerceTo(targetType);
            Expression falseValue = this.FalseValue.CoerceTo(targetType);

            ConstantExpression trueConst = trueValue as ConstantExpression;
            ConstantExpression falseConst = falseValue as ConstantExpression;

            if (targetType == typeof(bool))
            {
                // c ? t : false equals c && t, so the conditional collapses to a plain
                // conjunction (a conditional-and node: && between expressions builds &), and
                // likewise c ? true : f to c || f, c ? t : true to !c || t, c ? false : f to
                // !c && f.
                if (falseConst == BooleanConstantExpression.False)
                {
                    return op_LogicalAnd(this.Condition, trueValue);
                }
                else if (trueConst == BooleanConstantExpression.True)
                {
                    return op_LogicalOr(this.Condition, falseValue);
                }
                else if (falseConst == BooleanConstantExpression.True)
                {
                    return op_LogicalOr(!this.Condition, trueValue);
                }
                else if (trueConst == BooleanConstantExpression.False)
                {
                    return op_LogicalAnd(!this.Condition, falseValue);
                }
            }

            // A new conditional is built only if coercion changed at least one branch. Otherwise
            // the base coercion runs on the whole expression unchanged.
            Expression expression = (trueValue != this.TrueValue || falseValue != this.FalseValue) ? new ConditionalExpression(this.Condition, trueValue, falseValue) : base.CoerceTo(targetType);

            return expression;
        }
    }
}
