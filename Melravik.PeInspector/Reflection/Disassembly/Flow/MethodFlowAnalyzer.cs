/*
 * Analyzes a whole method body as one flow block spanning offset 0 to the given length. The
 * constructor makes a single top-level statement list the active statement block, and instruction
 * analysis drops a trailing return that carries no value.
 */
using System.Collections.Generic;
using Melravik.Lexical.Coding;
using System.Reflection.Emit;

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    /// <summary>
    /// Provides CIL analysis for method-like bodies, including methods, fields, and properties.
    /// </summary>
    internal class MethodFlowAnalyzer : FlowAnalyzer
    {
        private List<Statement> statements;

        public MethodFlowAnalyzer(MsilDecompilationContext context, int length)
            : base(context, 0, length, 0, length)
        {
            this.Statements = new List<Statement>();
            this.ActiveStatementBlock = this.Statements;
        }

        /// <summary>
        /// Gets the statements analyzed to far.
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

        protected override void AnalyzeInstruction()
        {
            Instruction record = this.Context.CurrentInstruction;

            // A ret that ends the body while the expression stack is empty returns nothing, so it
            // is only advanced past, with no statement emitted; any other ret goes to the base
            // analyzer.
            if (record.NextOffset == this.BlockEndOffset && record.OpCode == OpCodes.Ret && this.Context.Stack.ExpressionCount == 0)
            {
                this.Context.Advance();
            }
            else
            {
                base.AnalyzeInstruction();
            }
        }
    }
}
