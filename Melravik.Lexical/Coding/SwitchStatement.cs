/*
 * Models a switch over one expression with a list of case blocks, which the constructor creates
 * empty. Validation walks each case block's statements in order and hands each statement to its
 * own validation.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    public class SwitchStatement : Statement
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Expression switchExpression;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<CaseBlock> caseBlocks;

        public Expression SwitchExpression { get => switchExpression; set => switchExpression = value; }

        /// <summary>
        /// The setter is private, so callers fill the list created in the constructor instead of
        /// replacing it.
        /// </summary>
        public List<CaseBlock> CaseBlocks { get => caseBlocks; private set => caseBlocks = value; }

        public SwitchStatement(Expression switchExpression)
        {
            SwitchExpression = switchExpression;
            CaseBlocks = new List<CaseBlock>();
        }

        /// <summary>
        /// Validates the statements of every case block; a null switch expression is accepted.
        /// </summary>
        protected override void ValidateCore(CodingContext context)
        {
            foreach (CaseBlock caseBlock in CaseBlocks)
            {
                // Only the case blocks' statements are visited, and the switch expression is not
                // checked here even when it is set.
                foreach (Statement statement in caseBlock.Statements)
                {
                    statement.Validate(context);
                }
            }
        }
    }
}
