using Melravik.Lexical.Coding;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    /// <summary>Represents a flow analyzer for exception handler blocks.</summary>
    internal class ExceptionFlowAnalyzer : FlowAnalyzer
    {
        /// <summary>Gets or sets the try block.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private TryBlock _tryBlock;
        /// <summary>Gets the catch blocks.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IEnumerable<ExceptionHandlerFlowAnalyzer> _handlerFlows;
        /// <summary>Gets the finally block.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ExceptionHandlerFlowAnalyzer _finallyFlow;

        /// <summary>Gets the try block.</summary>
        public TryBlock TryBlock { get => _tryBlock; private set => _tryBlock = value; }
        /// <summary>Gets the catch blocks.</summary>
        public IEnumerable<ExceptionHandlerFlowAnalyzer> HandlerFlows { get => _handlerFlows; private set => _handlerFlows = value; }
        /// <summary>Gets the finally block.</summary>
        public ExceptionHandlerFlowAnalyzer FinallyFlow { get => _finallyFlow; private set => _finallyFlow = value; }

        /// <summary>Initializes a new <see cref="ExceptionFlowAnalyzer"/>.</summary>
        #region Signature
        public ExceptionFlowAnalyzer(FlowAnalyzer parentAnalyzer, Int32 blockStartOffset, Int32 blockEndOffset, Int32 tryLength, IEnumerable<ExceptionHandlingClause> clauses)
        #endregion
            : base(parentAnalyzer, blockStartOffset, blockEndOffset, blockStartOffset, blockStartOffset + tryLength)
        {
            // Create the analyzer for each exception handler block.
            var handlerFlows = new List<ExceptionHandlerFlowAnalyzer>();
            // Each clause gets its own analyzer spanning its handler offsets, in clause order, so
            // catch blocks come out in the same order as the clauses.
            foreach (var clause in clauses)
            {
                // Flags are compared for equality, so a clause with extra flag bits is neither
                // treated as finally nor given a catch type.
                var isFinallyBlock = clause.Flags == ExceptionHandlingClauseOptions.Finally;
                // Only typed catch clauses pass a catch type; finally, filter and fault handlers
                // pass null and so get no exception expression.
                var catchType = clause.Flags == ExceptionHandlingClauseOptions.Clause ? clause.CatchType : null;
                var subflow = new ExceptionHandlerFlowAnalyzer(this, clause.HandlerOffset, clause.HandlerOffset + clause.HandlerLength, catchType);
                handlerFlows.Add(subflow);
                if (isFinallyBlock)
                {
                    // If several finally clauses appeared, the last one would win, and the others
                    // would be emitted as catch blocks.
                    FinallyFlow = subflow;
                }
            }
            HandlerFlows = handlerFlows;
            TryBlock = new TryBlock();
            // The body of this analyzer ends at start plus tryLength, so only try statements are
            // collected here; handlers are analyzed separately on exit.
            ActiveStatementBlock = TryBlock.TryStatements;
        }

        /// <summary>Performs an operation on a local branch instruction.</summary>
        protected override void AnalyzeLocalBranch(MsilBranch branch)
        {
            // Check if the branch exits the try block.
            if (IsBranchToSubsequentBlock(branch))
            {
                // A jump past the protected region is the leave out of the try, which has no
                // source form, so it is dropped.
                Context.Advance();
            }
            else
                base.AnalyzeLocalBranch(branch);
        }

        /// <summary>Performs an operation on an inner branch instruction.</summary>
        protected override void AnalyzeInnerBranch(MsilBranch branch, FlowAnalyzer innerFlow)
        {
            // A leave from the try body or a handler, at any depth, to the end of the whole try
            // statement or past it (where a return through a local or an enclosing finally
            // goes) is where the block ends in source, so it is dropped like the leave above.
            if (branch.TargetOffset >= BlockEndOffset)
                Context.Advance();
            else
                base.AnalyzeInnerBranch(branch, innerFlow);
        }

        /// <summary>Invokes a handler when execution exits a method body.</summary>
        protected override void OnExitBody()
        {
            // The base runs first so the try body is complete before the handler blocks are
            // analyzed.
            base.OnExitBody();
            // Construct the statements for each of the catch blocks.
            foreach (var handlerFlow in HandlerFlows)
            {
                AnalyzeInnerBlock(handlerFlow);
                // Remove the catch expression from the block if it exists at the head.
                var statement = handlerFlow.CatchStatements.FirstOrDefault() as VariableDeclarationStatement;
                // When the exception was not stored with stloc, it surfaces as a declaration
                // initialized by the exception expression; that leading statement is removed
                // because the catch clause already stands for it.
                if (statement != null && statement.Initializer is ExceptionExpression)
                {
                    handlerFlow.CatchStatements.Remove(statement);
                }
                // Stage the handler statements as a catch block or as the finally block.
                if (handlerFlow != FinallyFlow)
                {
                    // ExceptionVariable stays null when the handler never stored the exception,
                    // giving a catch block without a variable.
                    // The caught type goes with the block, so that a handler without a variable is
                    // not written as one that catches everything.
                    var catchBlock = new CatchBlock(handlerFlow.ExceptionVariable) { ExceptionType = handlerFlow.ExceptionType };
                    catchBlock.Statements.AddRange(handlerFlow.CatchStatements);
                    TryBlock.CatchBlocks.Add(catchBlock);
                }
                else
                    TryBlock.FinallyStatements.AddRange(FinallyFlow.CatchStatements);
            }
        }
    }
}
