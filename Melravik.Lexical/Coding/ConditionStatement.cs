using System.Collections.Generic;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Runs its true statements when the condition holds and its false statements otherwise
    /// (if/else). Both lists start empty and are never replaced.
    /// </summary>
    public class ConditionStatement : Statement
    {
        /// <summary>
        /// Initializes a new instance of the ConditionStatement type.
        /// </summary>
        /// <param name="condition">The condition.</param>
        public ConditionStatement(Expression condition)
        {
            this.Condition = condition;
            this.TrueStatements = new List<Statement>();
            this.FalseStatements = new List<Statement>();
        }

        /// <summary>
        /// Gets or sets the condition.
        /// </summary>
        public Expression Condition { get; set; }

        /// <summary>
        /// Gets the statements run when the condition holds.
        /// </summary>
        public List<Statement> TrueStatements { get; private set; }

        /// <summary>
        /// Gets the statements run when the condition does not hold.
        /// </summary>
        public List<Statement> FalseStatements { get; private set; }

        public override string ToString()
        {
            return string.Format("if ({0}) {{ {1} }}", this.Condition, string.Join("; ", this.TrueStatements));
        }

        protected override void ValidateCore(CodingContext context)
        {
            if (this.Condition == null)
            {
                context.RecordError(new ValidationError(this, nameof(Condition), Messages.PropertyNotSetErrorMessage));
            }

            foreach (Statement statement in this.TrueStatements)
            {
                statement.Validate(context);
            }

            foreach (Statement statement in this.FalseStatements)
            {
                statement.Validate(context);
            }
        }
    }
}
