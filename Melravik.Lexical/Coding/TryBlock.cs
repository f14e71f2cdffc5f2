/*
 * Models a try statement as three groups: the try body, a list of catch blocks that each carry
 * their own statements, and the finally body. The constructor creates all three lists empty and
 * the setters are private, so callers fill them in place. Validation visits every statement in
 * order: the try body first, then each catch block, then the finally body.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Melravik.Lexical.Coding
{
    public class TryBlock : Statement
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Statement> tryStatements;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<CatchBlock> catchBlocks;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Statement> finallyStatements;

        public TryBlock()
        {
            TryStatements = new List<Statement>();
            CatchBlocks = new List<CatchBlock>();
            FinallyStatements = new List<Statement>();
        }

        public List<Statement> TryStatements { get => tryStatements; private set => tryStatements = value; }

        public List<CatchBlock> CatchBlocks { get => catchBlocks; private set => catchBlocks = value; }

        public List<Statement> FinallyStatements { get => finallyStatements; private set => finallyStatements = value; }

        /// <summary>
        /// Validates the try statements, the statements of every catch block and the finally
        /// statements.
        /// </summary>
        protected override void ValidateCore(CodingContext context)
        {
            foreach (Statement statement in TryStatements)
            {
                statement.Validate(context);
            }

            // Only each catch block's statements are visited, not other parts of the block.
            foreach (CatchBlock catchBlock in CatchBlocks)
            {
                foreach (Statement statement in catchBlock.Statements)
                {
                    statement.Validate(context);
                }
            }

            // An empty finally list adds nothing, so a try with no finally validates the same way
            // as one that has it.
            foreach (Statement statement in FinallyStatements)
            {
                statement.Validate(context);
            }
        }
    }
}
