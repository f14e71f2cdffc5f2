using System.Collections.Generic;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Repeats its statements while the condition holds, testing it before each pass (while) or
    /// after each pass (do ... while). A null condition repeats forever.
    /// </summary>
    public class LoopStatement : Statement
    {
        /// <summary>
        /// Initializes a new instance of the LoopStatement type.
        /// </summary>
        /// <param name="condition">The loop condition, or null if it is not known yet.</param>
        public LoopStatement(Expression condition)
        {
            this.Condition = condition;
            this.Statements = new List<Statement>();
        }

        /// <summary>
        /// Gets or sets the loop condition.
        /// </summary>
        public Expression Condition { get; set; }

        /// <summary>
        /// Gets or sets whether the condition is tested before each pass (while) rather than after
        /// it (do ... while).
        /// </summary>
        public bool EvaluateInitially { get; set; }

        /// <summary>
        /// Gets the statements of the loop body.
        /// </summary>
        public List<Statement> Statements { get; private set; }

        protected override void ValidateCore(CodingContext context)
        {
            foreach (Statement statement in this.Statements)
            {
                statement.Validate(context);
            }
        }
    }
}
