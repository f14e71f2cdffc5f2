namespace Melravik.PeInspector.Reflection.Disassembly
{
    using Melravik.Lexical.Coding;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Provides instruction flow analysis for methods, properties, constructors, and other bodies that contain exception handlers.
    /// </summary>
    internal class MsilExceptionFlowAnalyzer : MsilFlowAnalyzer
    {
        private TryBlock tryBlock;
        private IEnumerable<MsilExceptionHandlerFlowAnalyzer> handlerFlows;
        private MsilExceptionHandlerFlowAnalyzer finallyFlow;

        /// <summary>
        /// Initializes a new instance of the <see cref="MsilExceptionFlowAnalyzer" /> class.
        /// </summary>
        public MsilExceptionFlowAnalyzer(MsilFlowAnalyzer parentAnalyzer, int blockStartOffset, int blockEndOffset, int tryLength, IEnumerable<ExceptionHandlingClause> clauses)
            :base(parentAnalyzer, blockStartOffset, blockEndOffset, blockStartOffset, blockStartOffset + tryLength)
        {
            // One handler analyzer per clause, kept in clause order, so catch blocks come out in
            // the same order the clauses were listed.
            List<MsilExceptionHandlerFlowAnalyzer> flows = new List<MsilExceptionHandlerFlowAnalyzer>();
            foreach (ExceptionHandlingClause clause in clauses)
            {
                // The comparison is exact, so a clause is treated as finally only when its flags
                // are exactly the finally option.
                bool isFinal = clause.Flags == ExceptionHandlingClauseOptions.Finally;
                // A catch type is read only for plain typed catch clauses (flags of zero); filter,
                // fault and finally handlers get a null exception type.
                System.Type exceptionType = clause.Flags == 0 ? clause.CatchType : null;
                MsilExceptionHandlerFlowAnalyzer handlerFlow = new MsilExceptionHandlerFlowAnalyzer(this, clause.HandlerOffset, clause.HandlerOffset + clause.HandlerLength, exceptionType);
                flows.Add(handlerFlow);
                if (isFinal)
                {
                    // If several clauses are finally handlers, the last one listed wins, and the
                    // earlier ones are emitted as catch blocks.
                    this.FinallyFlow = handlerFlow;
                }
            }

            this.HandlerFlows = flows;
            this.TryBlock = new TryBlock();
            // Statements seen while walking the protected range land in the try part; handler
            // bodies are analyzed separately on exit.
            this.ActiveStatementBlock = this.TryBlock.TryStatements;
        }

        /// <summary>
        /// Gets the try block discovered by the analyzer.
        /// </summary>
        public TryBlock TryBlock
        {
            get
            {
                return this.tryBlock;
            }

            private set
            {
                this.tryBlock = value;
            }
        }

        /// <summary>
        /// Gets a collection of analyzers capable of analyzing catch handlers.
        /// </summary>
        public IEnumerable<MsilExceptionHandlerFlowAnalyzer> HandlerFlows
        {
            get
            {
                return this.handlerFlows;
            }

            private set
            {
                this.handlerFlows = value;
            }
        }

        /// <summary>
        /// Gets a reference to the analyzer responsible for analyzing the finally block, if one is found.
        /// </summary>
        public MsilExceptionHandlerFlowAnalyzer FinallyFlow
        {
            get
            {
                return this.finallyFlow;
            }

            private set
            {
                this.finallyFlow = value;
            }
        }

        /// <summary>
        /// Analyzes a record that represents a backward branch or goto instruction.
        /// </summary>
        /// <param name="branch">The goto record being analyzed.</param>
        protected override void AnalyzeLocalBranch(MsilBranch branch)
        {
            // A branch to the end of the whole block is the normal leave out of the try region, so
            // it is consumed here instead of becoming a goto.
            if (branch.TargetOffset != this.BlockEndOffset)
            {
                base.AnalyzeLocalBranch(branch);
            }
            else
            {
                // Exit, we are successfully finished and want to hit the ground running, advance to
                // next instruction and get ready for anything else that might be found elsewhere.
                this.Context.Advance();
            }
        }

        /// <summary>
        /// Occurs when exiting the body of the flow, after the last record has been consumed.
        /// </summary>
        protected override void OnExitBody()
        {
            // The base exit runs first so the try statements are finished before handler bodies
            // are analyzed and attached.
            base.OnExitBody();
            foreach (var tryHandler in this.HandlerFlows)
            {
                this.AnalyzeInnerBlock(tryHandler);

                // Some analyzers declare a variable in the beginning of their block, if the pattern is detected we replace this
                // variable with an anonymous one (that is, 'Catch TryException' instead of 'Catch var ex as TryException').
                VariableDeclarationStatement firstStatement = tryHandler.CatchStatements.FirstOrDefault() as VariableDeclarationStatement;
                // Only a leading declaration initialized from the caught exception is dropped; any
                // other first statement stays in the handler.
                if (firstStatement != null && firstStatement.Initializer is ExceptionExpression)
                {
                    tryHandler.CatchStatements.Remove(firstStatement);
                }

                // The finally handler is also in HandlerFlows, so it must be kept out of the catch
                // list and routed to the finally statements instead.
                if (tryHandler != this.FinallyFlow)
                {
                    CatchBlock catchBlock = new CatchBlock(tryHandler.ExceptionVariable) { ExceptionType = tryHandler.ExceptionType };
                    catchBlock.Statements.AddRange(tryHandler.CatchStatements);
                    this.TryBlock.CatchBlocks.Add(catchBlock);
                }
                else
                {
                    this.TryBlock.FinallyStatements.AddRange(this.FinallyFlow.CatchStatements);
                }
            }
        }
    }
}
