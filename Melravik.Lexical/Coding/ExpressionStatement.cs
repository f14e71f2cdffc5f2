using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Evaluates an expression for its effect, such as a call.
    /// </summary>
    public class ExpressionStatement : Statement
    {
        /// <summary>
        /// Initializes a new instance of the ExpressionStatement type.
        /// </summary>
        /// <param name="expression">The evaluated expression.</param>
        public ExpressionStatement(Expression expression)
        {
            this.Expression = expression;
        }

        /// <summary>
        /// Gets the evaluated expression.
        /// </summary>
        public Expression Expression { get; private set; }

        public override string ToString()
        {
            return this.Expression == null ? string.Empty : this.Expression.ToString();
        }

        protected override void ValidateCore(CodingContext context)
        {
            if (this.Expression == null)
            {
                context.RecordError(new ValidationError(this, nameof(Expression), Messages.PropertyNotSetErrorMessage));
            }
        }
    }
}
