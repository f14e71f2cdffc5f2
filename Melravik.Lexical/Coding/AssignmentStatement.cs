using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Assigns a value to a target, such as a variable, field or indexer reference.
    /// </summary>
    public class AssignmentStatement : Statement
    {
        /// <summary>
        /// Initializes a new instance of the AssignmentStatement type.
        /// </summary>
        /// <param name="variable">The assigned target.</param>
        /// <param name="initializer">The assigned value.</param>
        public AssignmentStatement(Expression variable, Expression initializer)
        {
            this.Variable = variable;
            this.Initializer = initializer;
        }

        /// <summary>
        /// Gets the assigned target.
        /// </summary>
        public Expression Variable { get; private set; }

        /// <summary>
        /// Gets the assigned value.
        /// </summary>
        public Expression Initializer { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} = {1}", this.Variable, this.Initializer);
        }

        protected override void ValidateCore(CodingContext context)
        {
            if (this.Variable == null)
            {
                context.RecordError(new ValidationError(this, nameof(Variable), Messages.PropertyNotSetErrorMessage));
            }

            if (this.Initializer == null)
            {
                context.RecordError(new ValidationError(this, nameof(Initializer), Messages.PropertyNotSetErrorMessage));
            }
        }
    }
}
