using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The base of every expression kind. The operators build expression trees; they are not
    /// tests, so there is no == or != and comparisons of expressions stay by reference.
    /// </summary>
    public abstract class Expression
    {
        /// <summary>
        /// Initializes a new instance of the Expression type.
        /// </summary>
        protected Expression()
        { }

        /// <summary>
        /// Gets the direct subexpressions of the expression; none by default.
        /// </summary>
        public virtual Expression[] Subexpressions
        {
            get
            {
                return new Expression[0];
            }
        }

        /// <summary>
        /// Evaluates the expression, the handler of the ExpressionEvaluator.
        /// </summary>
        /// <param name="context">Contains options, scope, and other environment variables that are used during evaluation.</param>
        /// <returns>The type and value of the result.</returns>
        [ExpressionAction("Evaluate")]
        public abstract ExpressionResult Evaluate(ExpressionEvaluateContext context);

        /// <summary>
        /// Emits CIL for the evaluation of the expression, the handler of the ExpressionCompiler.
        /// Kinds that cannot be compiled keep this default, which throws NotSupportedException.
        /// </summary>
        /// <returns>The type of the value the CIL leaves on the stack.</returns>
        [ExpressionAction("Compile")]
        public virtual Type Compile(ExpressionCompileContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the expression coerced to the target type. Kinds that know no better return the
        /// expression itself.
        /// </summary>
        public virtual Expression CoerceTo(Type targetType)
        {
            return this;
        }

        /// <summary>
        /// Gets the logical complement of the expression; by default its negation.
        /// </summary>
        public virtual Expression Invert()
        {
            return Negate();
        }

        /// <summary>
        /// Gets the logical negation of the expression, a logical-not operation on it.
        /// </summary>
        public virtual Expression Negate()
        {
            return new UnaryOperationExpression(this, ExpressionOperator.LogicalNot, null);
        }

        /// <summary>
        /// Builds an equality test of the two expressions.
        /// </summary>
        public static Expression Equality(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Equality, null);
        }

        /// <summary>
        /// Builds an inequality test of the two expressions.
        /// </summary>
        public static Expression Inequality(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Inequality, null);
        }

        /// <summary>
        /// Builds the conditional-and of the two expressions. The &amp;&amp; operator between
        /// expressions gives a bitwise-and instead, as C# composes it from &amp;.
        /// </summary>
        public static Expression op_LogicalAnd(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LogicalAnd, null);
        }

        /// <summary>
        /// Builds the conditional-or of the two expressions.
        /// </summary>
        public static Expression op_LogicalOr(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LogicalOr, null);
        }

        public static Expression operator !(Expression operand)
        {
            return operand.Invert();
        }

        public static Expression operator -(Expression operand)
        {
            return new UnaryOperationExpression(operand, ExpressionOperator.Negation, null);
        }

        public static Expression operator ~(Expression operand)
        {
            return new UnaryOperationExpression(operand, ExpressionOperator.BitwiseComplement, null);
        }

        public static Expression operator +(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Addition, null);
        }

        public static Expression operator -(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Subtraction, null);
        }

        public static Expression operator *(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Multiplication, null);
        }

        public static Expression operator /(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Division, null);
        }

        public static Expression operator %(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Modulus, null);
        }

        public static Expression operator &(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.BitwiseAnd, null);
        }

        public static Expression operator |(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.BitwiseOr, null);
        }

        public static Expression operator <(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LessThan, null);
        }

        public static Expression operator >(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.GreaterThan, null);
        }

        public static Expression operator <=(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LessThanOrEqualTo, null);
        }

        public static Expression operator >=(Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.GreaterThanOrEqualTo, null);
        }

        /// <summary>
        /// Always false, together with operator false, so that a &amp;&amp; b and a || b between
        /// expressions build a &amp; b and a | b.
        /// </summary>
        public static bool operator true(Expression expression)
        {
            return false;
        }

        public static bool operator false(Expression expression)
        {
            return false;
        }
    }
}
