using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.Mirror.CliMetadata;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    /// <summary>Represents a flow analyzer for condition blocks.</summary>
    internal class ConditionFlowAnalyzer : FlowAnalyzer
    {
        /// <summary>Gets or sets the start offset of the false branch block.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Int32 _elseStartOffset;
        /// <summary>Backing field for <see cref="Condition"/>.</summary>
        private Expression _condition;
        /// <summary>Backing field for <see cref="ConditionStatement"/>.</summary>
        private ConditionStatement _conditionStatement;
        /// <summary>Gets or sets the expression pushed if the condition was true.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Expression _trueExpression;
        /// <summary>Gets or sets the expression pushed if the condition was false.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Expression _falseExpression;
        /// <summary>Gets or sets the <see cref="SwitchStatement"/> if the condition was part of a switch.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private SwitchStatement _switchStatement;
        /// <summary>The entries the branch left below its condition, top first, which code that only the branch reaches starts with.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly MsilEvaluationStackEntry[] _branchStack;

        /// <summary>Initializes a new <see cref="ConditionFlowAnalyzer"/>.</summary>
        #region Signature
        public ConditionFlowAnalyzer(FlowAnalyzer parent, Expression condition, Int32 blockStartOffset, Int32 blockEndOffset, Int32 bodyStartOffset, Int32 bodyEndOffset)
        #endregion
            : base(parent, blockStartOffset, blockEndOffset, bodyStartOffset, bodyEndOffset)
        {
            // The condition is required because the statement, its negations and the ternary form
            // all build on it.
            if (condition == null) throw new ArgumentNullException("condition");
            // The statement is created before Condition is set because the Condition setter writes
            // through to ConditionStatement.
            ConditionStatement = new ConditionStatement(condition);
            Condition = condition;
            ActiveStatementBlock = ConditionStatement.TrueStatements;
            _branchStack = Enumerable.Range(0, Context.Stack.ExpressionCount).Select(Context.Stack.PeekStackEntry).ToArray();
        }

        /// <summary>Gets or sets the start offset of the false branch block.</summary>
        public Int32 ElseStartOffset { get => _elseStartOffset; private set => _elseStartOffset = value; }
        /// <summary>Gets or sets the expression to evaluate to determine the runtime branch.</summary>
        /// <remarks>This expression does not honor the semantics of the conditional branch instruction opcode.</remarks>
        public Expression Condition { get => _condition; set { _condition = value; ConditionStatement.Condition = value; } }
        /// <summary>Gets the statement that represents the condition block.</summary>
        public ConditionStatement ConditionStatement { get => _conditionStatement; private set { _conditionStatement = value; if (value != null) value.Condition = Condition; } }
        /// <summary>Gets or sets the expression pushed if the condition was true.</summary>
        public Expression TrueExpression { get => _trueExpression; private set => _trueExpression = value; }
        /// <summary>Gets or sets the expression pushed if the condition was false.</summary>
        public Expression FalseExpression { get => _falseExpression; private set => _falseExpression = value; }
        /// <summary>Gets or sets the <see cref="SwitchStatement"/> if the condition was part of a switch.</summary>
        public SwitchStatement SwitchStatement { get => _switchStatement; internal set => _switchStatement = value; }

        /// <summary>Invokes a handler when execution exits a block of instructions.</summary>
        protected override void OnExitBlock()
        {
            // Reaching the block end with a true expression means both branches pushed a value, so
            // the pair becomes a ternary.
            base.OnExitBlock();
            // The code after a block that returns or throws is reached by the branch only
            // (dup; brtrue; pop; ret, as Roslyn compiles a?.M()).
            var lastFlowControl = Context.GetInstructionJustBefore(BlockEndOffset).OpCode.FlowControl;
            if (lastFlowControl == FlowControl.Return || lastFlowControl == FlowControl.Throw)
                RestoreBranchStack();
            // Check if exiting from a ternary expression.
            if (TrueExpression != null)
            {
                // The else branch's value is on top of the stack; its type is reused as the type
                // of the whole ternary.
                var falseExpressionEntry = Context.Stack.PopStackEntry();
                FalseExpression = falseExpressionEntry.Expression;
                var expression = new ConditionalExpression(Condition, TrueExpression, FalseExpression);
                // Push the ternary expression to the evaluation context.
                Context.Stack.PushStackEntry(expression, falseExpressionEntry.ExpressionType);
                // Tear down the now represented true and false blocks to prevent statements from also being emitted directly to these blocks.
                ConditionStatement = null;
            }
            // A block that only put another value in place of the one the branch keeps
            // (dup; brtrue; pop; value, as a ?? b compiles) leaves one of the two.
            else if (ConditionStatement.TrueStatements.Count == 0 && ConditionStatement.FalseStatements.Count == 0 && _branchStack.Length > 0
                && Context.Stack.ExpressionCount == _branchStack.Length && Context.Stack.PeekExpression() != _branchStack[0].Expression)
            {
                var expression = new ConditionalExpression(Condition, Context.Stack.PopExpression(), _branchStack[0].Expression);
                Context.Stack.PushStackEntry(expression, _branchStack[0].ExpressionType);
                ConditionStatement = null;
            }
        }

        /// <summary>Performs an operation on an inner branch instruction.</summary>
        protected override void AnalyzeInnerBranch(MsilBranch branch, FlowAnalyzer innerFlow)
        {
            // Same else detection as AnalyzeLocalBranch, but this tests BodyContains rather than
            // BlockContains and does not suppress the branch, which the base still handles.
            var instruction = Context.CurrentInstruction;
            // Check if the analyzer hasn't started decomposing the else block, the branch exits the if block early, and the body's not one big instruction.
            if (instruction.NextOffset == BodyEndOffset && branch.TargetOffset > BlockEndOffset
                // Check if the branch targets some outer flow or body end offset.
                && (ParentAnalyzer.BodyContains(branch.TargetOffset) || branch.TargetOffset == ParentAnalyzer.BodyEndOffset))
            {
                // Extend the if block to contain the else block.
                ElseStartOffset = BodyEndOffset;
                // Example: a body ending at 0x20 with a jump to 0x30 makes 0x20 to 0x30 the else
                // part and the whole block end at 0x30.
                ExtendBlockTo(branch.TargetOffset);
                // Change the current active body to the else block for the remainder of this branch.
                BodyEndOffset = branch.TargetOffset;
                // Check if the analyzer isn't in a ternary expression, i.e. the body of both blocks weren't short circuited.
                if (ElseStartOffset < BodyEndOffset)
                {
                    // When both bodies meet at the same offset there is no else body, and
                    // statements stay in the true block.
                    ActiveStatementBlock = ConditionStatement.FalseStatements;
                }
            }
            // The base always runs, even after the block was widened into an if/else.
            base.AnalyzeInnerBranch(branch, innerFlow);
        }

        /// <summary>Performs an operation on a local conditional branch instruction.</summary>
        protected override void AnalyzeLocalConditionalBranch(MsilBranch branch)
        {
            // Check if the analyzer requested to continue on the current instruction and the branch moves past the if block.
            if (IsBranchToSubsequentBlock(branch) && ActiveStatementBlock == ConditionStatement.TrueStatements
                && ActiveStatementBlock.Count == 0)
            {
                // A further test that jumps past the block while no true statements exist yet is a
                // short-circuit; it joins the condition as "Condition && !result".
                var conditionResult = Context.Stack.PopExpression();
                Condition = Expression.op_LogicalAnd(Condition, !conditionResult);
                Context.Advance();
            }
            // Check if the branch exits the bounds of this flow and the branch target lies within the bounds of the parent body.
            else if (Context.CurrentInstruction.NextOffset == BlockEndOffset && ParentAnalyzer.BodyContains(branch.TargetOffset)
                // Check if no instructions were branched over.
                && ConditionStatement.TrueStatements.Count == 0 && TrueExpression == null)
            {
                // Negate the conditional branch result so it fits this flow's condition operator.
                var conditionResult = Context.Stack.PopExpression();
                // Coercion makes sure the negation below is a boolean not rather than a bitwise
                // complement.
                conditionResult = conditionResult.CoerceTo(SystemTypes.Boolean);
                conditionResult = !conditionResult;
                // Re-zombify the result to prevent this operand from being displayed as the operand of an instruction, which it isn't.
                conditionResult = conditionResult.CoerceTo(SystemTypes.Boolean);
                // The earlier test skipped this body when true, so the rebuilt guard is
                // "!Condition || result", and the body after this branch is the new true block.
                var invertedCondition = Expression.op_LogicalOr(!Condition, conditionResult);
                Condition = invertedCondition;
                // Extend the analyzer to account for the body of the inverted condition.
                ExtendBlockTo(branch.TargetOffset);
                // The body is moved past this branch instruction to its target, so following
                // instructions are analyzed as the new true body.
                BodyEndOffset = branch.TargetOffset;
                BodyStartOffset = Context.CurrentInstruction.NextOffset;
                // Suppress the branch instruction.
                Context.Advance();
            }
            else
                base.AnalyzeLocalConditionalBranch(branch);
        }

        /// <summary>Performs an operation on a local branch instruction.</summary>
        protected override void AnalyzeLocalBranch(MsilBranch branch)
        {
            // Check if the analyzer hasn't started decomposing the else block, the branch exits the if block early, and the body's not one big instruction.
            if (Context.CurrentInstruction.NextOffset == BodyEndOffset && branch.TargetOffset > BlockEndOffset
                // Check if the branch targets some outer flow or body end offset.
                && (ParentAnalyzer.BlockContains(branch.TargetOffset) || branch.TargetOffset == ParentAnalyzer.BodyEndOffset))
            {
                // Extend the if block to contain the else block.
                ElseStartOffset = BodyEndOffset;
                // BlockContains is used here, so a target anywhere in the parent block, not only
                // its body, counts as the end of an else.
                ExtendBlockTo(branch.TargetOffset);
                // Change the current active body to the else block for the remainder of this branch.
                BodyEndOffset = branch.TargetOffset;
                // Check if the if block had any statements, that an expression isn't already offered up, and the condition isn't a switch case fallthrough.
                if (ConditionStatement.TrueStatements.Count == 0 && Context.Stack.ExpressionCount > 0 && TrueExpression == null && SwitchStatement == null)
                {
                    // A value left on the stack with no statements recorded is the true result of
                    // a ternary; OnExitBlock pairs it with the false result.
                    TrueExpression = Context.Stack.PopExpression();
                }
                // The else block is reached by the branch only, whose stack the if block may have
                // taken from (dup; brtrue; pop; br).
                RestoreBranchStack();
                // Check if the analyzer isn't in a ternary expression, i.e. the body of both blocks weren't short circuited.
                if (ElseStartOffset < BodyEndOffset)
                {
                    // When else start equals the new body end the else body is empty, so the true
                    // block stays active.
                    ActiveStatementBlock = ConditionStatement.FalseStatements;
                }
                // Suppress the branch instruction.
                Context.Advance();
            }
            else
                base.AnalyzeLocalBranch(branch);
        }

        /// <summary>
        /// Gives back the stack the branch left when this block took from it, for code that only
        /// the branch reaches.
        /// </summary>
        private void RestoreBranchStack()
        {
            if (Context.Stack.ExpressionCount >= _branchStack.Length)
                return;
            Context.Stack.Clear();
            foreach (var entry in _branchStack.Reverse())
                Context.Stack.PushStackEntry(entry);
        }
    }
}
