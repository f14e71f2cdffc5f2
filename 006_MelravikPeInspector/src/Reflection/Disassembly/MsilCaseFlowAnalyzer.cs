using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using System;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// Provides a flow analyzer for CIL case blocks.
    /// </summary>
    internal class MsilCaseFlowAnalyzer : MsilFlowAnalyzer
    {
        private Expression[] labels;

        private CaseBlock caseBlock;

        /// <summary>
        /// Gets a collection of case labels.
        /// </summary>
        public Expression[] Labels
        {
            get
            {
                return this.labels;
            }

            private set
            {
                this.labels = value;
            }
        }

        /// <summary>
        /// Gets the case block that receives the analyzed statements.
        /// </summary>
        public CaseBlock CaseBlock
        {
            get
            {
                return this.caseBlock;
            }

            private set
            {
                this.caseBlock = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsilCaseFlowAnalyzer" /> class.
        /// </summary>
        public MsilCaseFlowAnalyzer(MsilSwitchFlowAnalyzer parent, int blockStartOffset, int blockEndOffset, CaseBlock caseBlock)
            : base(parent, blockStartOffset, blockEndOffset, blockStartOffset, blockEndOffset)
        {
            // A null case block is rejected here because ActiveStatementBlock below, and every
            // statement the analyzer produces, depend on it.
            if (caseBlock == null) throw new ArgumentNullException("caseBlock");
            this.CaseBlock = caseBlock;
            // The analyzed range is the whole case body, so all statements from start to end
            // offset go straight into this case block.
            this.ActiveStatementBlock = this.CaseBlock.Statements;
        }
    }
}
