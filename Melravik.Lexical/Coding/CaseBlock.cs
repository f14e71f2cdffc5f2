using System.Collections.Generic;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// One case of a switch statement: a label value, or null for the default case, and the
    /// statements that follow it.
    /// </summary>
    public class CaseBlock
    {
        /// <summary>
        /// Initializes a new instance of the CaseBlock type.
        /// </summary>
        /// <param name="label">The case value, or null for the default case.</param>
        public CaseBlock(Expression label)
        {
            this.Label = label;
            this.Statements = new List<Statement>();
        }

        /// <summary>
        /// Gets the case value, or null for the default case.
        /// </summary>
        public Expression Label { get; private set; }

        /// <summary>
        /// Gets the statements of the case.
        /// </summary>
        public List<Statement> Statements { get; private set; }
    }
}
