using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Continues execution at a label when a condition holds.
    /// </summary>
    public class ConditionalBranchStatement : Statement
    {
        /// <summary>
        /// Initializes a new instance of the ConditionalBranchStatement type.
        /// </summary>
        /// <param name="condition">The condition of the branch.</param>
        /// <param name="target">The label execution continues at.</param>
        public ConditionalBranchStatement(Expression condition, Label target)
        {
            this.Condition = condition;
            this.Target = target;
        }

        /// <summary>
        /// Gets the condition of the branch.
        /// </summary>
        public Expression Condition { get; private set; }

        /// <summary>
        /// Gets the label execution continues at.
        /// </summary>
        public Label Target { get; private set; }

        protected override void ValidateCore(CodingContext context)
        {
            if (this.Condition == null)
            {
                context.RecordError(new ValidationError(this, nameof(Condition), Messages.PropertyNotSetErrorMessage));
            }

            if (this.Target == null)
            {
                context.RecordError(new ValidationError(this, nameof(Target), Messages.PropertyNotSetErrorMessage));
            }
        }
    }
}
