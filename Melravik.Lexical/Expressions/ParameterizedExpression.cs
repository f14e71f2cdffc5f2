using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents an expression that takes arguments.
    /// </summary>
    public abstract class ParameterizedExpression : Expression
    {
        // Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<Expression> _arguments;

        /// <summary>
        /// Initializes a new instance of ParameterizedExpression.
        /// </summary>
        /// <param name="arguments">The arguments passed to the function.</param>
        protected ParameterizedExpression(IList<Expression> arguments)
        {
            // The list is stored as given, not copied, so later changes made by the caller show up
            // in this expression.
            ArgumentValidation.CheckNullArgument("arguments", arguments);

            this.Arguments = arguments;
        }

        /// <summary>
        /// Gets the string value of the function expression.
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();

            output.Append("(");
            // Each argument is formatted with its own ToString; two arguments a and b print as
            // "(a, b)".
            output.Append(String.Join(", ", this.Arguments));
            output.Append(")");

            return output.ToString();
        }

        /// <summary>
        /// Returns the object's hash code.
        /// </summary>
        /// <returns>The object's hash code.</returns>
        public override int GetHashCode()
        {
            // XOR makes the hash ignore argument order, and identical pairs cancel out: arguments
            // (x, x) hash to 0, the same as an empty list.
            int result = 0;
            foreach (Expression e in this.Arguments)
            {
                result ^= e.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Returns an equality check.
        /// </summary>
        /// <param name="obj">Another object.</param>
        public override bool Equals(object obj)
        {
            // Equality falls back to the base class even though the hash is computed from the
            // arguments.
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns a snapshot array, so replacing its elements does not change Arguments.
        /// </summary>
        public override Expression[] Subexpressions 
        { 
            get 
            {
                return this.Arguments.ToArray();
            } 
        }

        /// <summary>
        /// The stored list is edited in place and the same instance is returned, so the change is
        /// visible everywhere that list is shared. A read-only list will throw here.
        /// </summary>
        protected IList<Expression> ReplaceArgument(Expression toReplace, Expression replaceWith)
        {
            IList<Expression> arguments = this.Arguments;
            for (int i = 0; i < arguments.Count; ++i)
            {
                // Matching uses reference identity, not Equals. Every occurrence of that exact
                // instance is replaced, and equal but distinct expressions are left alone.
                if (Object.ReferenceEquals(arguments[i], toReplace))
                {
                    arguments[i] = replaceWith;
                }
            }

            return arguments;
        }

        /// <summary>
        /// Gets the expression's arguments.
        /// </summary>
        public IList<Expression> Arguments { get { return _arguments; } private set { _arguments = value; } }

        #region Expression overrides

        /// <summary>
        /// Evaluates each of the arguments.
        /// </summary>
        /// <param name="context">The expression context.</param>
        /// <returns>The evaluated arguments.</returns>
        public ExpressionResult[] EvaluateArguments(ExpressionEvaluateContext context)
        {
            // Arguments are evaluated left to right, and each result lands at the same index as
            // its argument.
            Expression[] arguments = this.Arguments.ToArray();
            return Array.ConvertAll<Expression, ExpressionResult>(arguments, context.ExecuteSubexpression);
        }

        /// <summary>
        /// Compiles each of the arguments.
        /// </summary>
        /// <param name="context">The expression context.</param>
        /// <returns>The evaluated arguments.</returns>
        public Type[] CompileArguments(ExpressionCompileContext context)
        {
            IList<Expression> arguments = this.Arguments;
            Type[] argumentTypes = new Type[arguments.Count];

            for (int i = 0; i < arguments.Count; ++i)
            {
                // Each argument's compiled type is stored at the same index as the argument, so
                // the returned types line up with Arguments.
                argumentTypes[i] = context.ExecuteSubexpression(arguments[i]);
            }

            return argumentTypes;
        }

        #endregion
    }
}
