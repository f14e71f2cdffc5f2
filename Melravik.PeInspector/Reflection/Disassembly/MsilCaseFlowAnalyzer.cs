using System.Collections.Generic;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.PeInspector.Reflection.Disassembly.Flow;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// Provides a flow analyzer for CIL case blocks.
    /// </summary>
    internal class MsilCaseFlowAnalyzer : FlowAnalyzer
    {
        private List<Expression> labels;

        private List<Statement> statements;

        /// <summary>
        /// Gets a collection of case labels.
        /// </summary>
        public List<Expression> Labels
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
        /// Gets the analyzed statements of the case body; the switch analyzer puts them into the
        /// case block of the last label.
        /// </summary>
        public List<Statement> Statements
        {
            get
            {
                return this.statements;
            }

            private set
            {
                this.statements = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsilCaseFlowAnalyzer" /> class.
        /// </summary>
        public MsilCaseFlowAnalyzer(SwitchFlowAnalyzer parent, int blockStartOffset, int blockEndOffset)
            : base(parent, blockStartOffset, blockEndOffset, blockStartOffset, blockEndOffset)
        {
            this.Labels = new List<Expression>();
            this.Statements = new List<Statement>();
            // The analyzed range is the whole case body, so all statements from start to end
            // offset go straight into this list.
            this.ActiveStatementBlock = this.Statements;
        }
    }
}
