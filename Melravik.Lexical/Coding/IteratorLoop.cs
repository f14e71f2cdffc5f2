using System.Collections.Generic;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Runs its statements once for each element of a source, with the element in a variable
    /// (foreach).
    /// </summary>
    public class IteratorLoop : Statement
    {
        /// <summary>
        /// Initializes a new instance of the IteratorLoop type.
        /// </summary>
        public IteratorLoop()
        {
            this.Statements = new List<Statement>();
        }

        /// <summary>
        /// Gets or sets the enumerated source.
        /// </summary>
        public Expression Source { get; set; }

        /// <summary>
        /// Gets or sets the variable that holds the current element.
        /// </summary>
        public LocalVariable ElementVariable { get; set; }

        /// <summary>
        /// Gets the statements of the loop body.
        /// </summary>
        public List<Statement> Statements { get; private set; }

        protected override void ValidateCore(CodingContext context)
        {
            if (this.Source == null)
            {
                context.RecordError(new ValidationError(this, nameof(Source), Messages.PropertyNotSetErrorMessage));
            }

            if (this.ElementVariable == null)
            {
                context.RecordError(new ValidationError(this, nameof(ElementVariable), Messages.PropertyNotSetErrorMessage));
            }

            foreach (Statement statement in this.Statements)
            {
                statement.Validate(context);
            }
        }
    }
}
