using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.Mirror.CliMetadata;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    /// <summary>Represents a flow analyzer for loop blocks.</summary>
    internal class LoopFlowAnalyzer : FlowAnalyzer
    {
        /// <summary>Gets or sets the statement that represents the loop block.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private LoopStatement _loopStatement;
        /// <summary>Gets or sets any statements that appear in the beginning of the loop body.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<Statement> _extraStatements;

        /// <summary>Gets the statement that represents the loop block.</summary>
        public LoopStatement LoopStatement { get => _loopStatement; private set => _loopStatement = value; }

        /// <summary>Initializes a new <see cref="LoopFlowAnalyzer"/>.</summary>
        #region Signature
        public LoopFlowAnalyzer(FlowAnalyzer parentAnalyzer, LoopStatement loopStatement, Int32 blockStartOffset, Int32 blockEndOffset, Int32 bodyStartOffset, Int32 bodyEndOffset)
        #endregion
            : base(parentAnalyzer, blockStartOffset, blockEndOffset, bodyStartOffset, bodyEndOffset)
        {
            // The loop statement is owned by the caller; only its Condition and Statements are
            // changed here.
            LoopStatement = loopStatement;
            ExtraStatements = new List<Statement>();
        }

        /// <summary>Gets any statements that appear in the beginning of the loop body.</summary>
        public List<Statement> ExtraStatements { get => _extraStatements; private set => _extraStatements = value; }

        /// <summary>Invokes a handler when execution enters a method body.</summary>
        protected override void OnEnterBody()
        {
            base.OnEnterBody();
            // The active block switches only on body entry, so instructions between block start
            // and body start are recorded into the parent's active block.
            ActiveStatementBlock = LoopStatement.Statements;
        }

        /// <summary>Invokes a handler when execution exits a block of instructions.</summary>
        protected override void OnExitBlock()
        {
            base.OnExitBlock();
        }

        /// <summary>Invokes a handler when execution exits a method body.</summary>
        protected override void OnExitBody()
        {
            base.OnExitBody();
        }

        /// <summary>Performs an operation on an inner branch instruction.</summary>
        protected override void AnalyzeInnerBranch(MsilBranch branch, FlowAnalyzer innerFlow)
        {
            // Check if the branch instruction is a continue statement.
            if (branch.TargetOffset == BodyEndOffset)
            {
                // A jump to the body end goes to the condition check, which is a continue.
                Context.RecordStatement(new LoopContinueStatement());
                Context.Advance();
            }
            // Check if the branch exits the bounds of the loop block.
            else if (IsBranchToSubsequentBlock(branch))
            {
                // Continue is checked first, so a jump to the body end is never taken as an exit.
                Context.RecordStatement(new LoopExitStatement());
                Context.Advance();
            }
            else
                base.AnalyzeInnerBranch(branch, innerFlow);
        }

        /// <summary>Invokes a handler when the loop condition has been resolved.</summary>
        private void OnLoopCondition(Expression condition)
        {
            // Several tests combine with "&&" in the order they are found; example: tests a then b
            // give "a && b".
            condition = condition.CoerceTo(SystemTypes.Boolean);
            if (LoopStatement.Condition == null) LoopStatement.Condition = condition;
            else LoopStatement.Condition = Expression.op_LogicalAnd(LoopStatement.Condition, condition);
        }

        /// <summary>Performs an operation on a local conditional branch instruction.</summary>
        protected override void AnalyzeLocalConditionalBranch(MsilBranch branch)
        {
            // Check if this branch was made in the post condition.
            var instruction = Context.CurrentInstruction;
            // A test at or past the body end that jumps past the loop leaves it, so the loop
            // continues while it is false; hence the negation.
            if (instruction.Offset >= BodyEndOffset && IsBranchToSubsequentBlock(branch))
            {
                var conditionResult = Context.Stack.PopExpression();
                OnLoopCondition(!conditionResult);
                Context.Advance();
            }
            // Check if this outer branch analysis was requested but the result wasn't used for anything.
            else if (instruction.NextOffset == BlockEndOffset)
            {
                // A test on the last instruction of the block, which jumps back rather than out,
                // continues the loop while it is true, so it is used unnegated.
                var conditionResult = Context.Stack.PopExpression();
                // Check if the condition is just a variable and the loop is an if A != B style jump loop where A is the variable.
                if (conditionResult is BoundVariableReferenceExpression && LoopStatement.Statements.Count > 0)
                {
                    var priorStatement = LoopStatement.Statements.Last() as AssignmentStatement;
                    // When the tested variable was assigned by the last statement of the body,
                    // that assignment is folded into the condition and removed from the body.
                    if (priorStatement != null && priorStatement.Variable.Equals(conditionResult))
                    {
                        // Rewrite the previous regurgitation statement as a condition.
                        conditionResult = priorStatement.Initializer;
                        LoopStatement.Statements.Remove(priorStatement);
                    }
                }
                // Offer up the result of the test.
                OnLoopCondition(conditionResult);
                Context.Advance();
            }
            else
                base.AnalyzeLocalConditionalBranch(branch);
        }
    }
}
