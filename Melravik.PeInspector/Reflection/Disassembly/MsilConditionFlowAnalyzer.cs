using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using System;
namespace Melravik.PeInspector.Reflection.Disassembly
{
	/// <summary>
	/// Builds an if/else statement, or a conditional expression when the true branch only leaves a
	/// value on the stack and no statements.
	/// </summary>
	internal class MsilConditionFlowAnalyzer : MsilFlowAnalyzer
	{
		private Expression _condition;
		private ConditionStatement _conditionStatement;

		public MsilConditionFlowAnalyzer(MsilFlowAnalyzer parent, Expression condition, int blockStartOffset, int blockEndOffset, int bodyStartOffset, int bodyEndOffset)
			: base(parent, blockStartOffset, blockEndOffset, bodyStartOffset, bodyEndOffset)
		{
			if (condition == null) throw new ArgumentNullException("condition");

			// ConditionStatement must exist before Condition is set, because the Condition setter
			// writes through it; its own setter copies a still-null Condition, so the assignment
			// that follows is required.
			ConditionStatement = new ConditionStatement(condition);
			Condition = condition;
			ActiveStatementBlock = ConditionStatement.TrueStatements;
		}

		public int ElseStartOffset { get; private set; }
		public Expression Condition
		{
			get
			{
				return _condition;
			}
			set
			{
				_condition = value;
				ConditionStatement.Condition = value;
			} 
		}
		public ConditionStatement ConditionStatement
		{
			get
			{
				return _conditionStatement;
			}
			private set
			{
				_conditionStatement = value;
				if (value != null)
					value.Condition = Condition;
			}
		}
		public Expression TrueExpression { get; private set; }
		public Expression FalseExpression { get; private set; }

		protected override void OnExitBlock()
		{
			base.OnExitBlock();

			// A captured true expression means the value now on the stack is the false branch's
			// result. Both are merged into one expression that takes the false branch's type.
			if (TrueExpression != null)
			{
				var stackEntry = Context.PopStackEntry();
				FalseExpression = stackEntry.Expression;
				SwitchExpression switchExpression = new SwitchExpression(Condition, TrueExpression, FalseExpression);
				Context.PushStackEntry(switchExpression, stackEntry.ExpressionType);
				// From here on Condition must not be set, since its setter writes through
				// ConditionStatement.
				ConditionStatement = null;
			}
		}

		protected override void AnalyzeInnerBranch(MsilBranch branch, MsilFlowAnalyzer innerFlow)
		{
			// If we're at the end of the true-block, and the branch is pointing beyond the bounds of our block,
			// AND the block we're in has contained the branch's target...
			// We've found a general else-block.
			if (Context.CurrentRecord.NextOffset == BodyEndOffset && branch.TargetOffset > BlockEndOffset && 
				(ParentAnalyzer.BlockContains(branch.TargetOffset) ||
				 branch.TargetOffset == ParentAnalyzer.BlockEndOffset))
			{
				// Mark the start of the else block
				ElseStartOffset = BodyEndOffset;
				// Expand the block to include the else block
				BlockEndOffset = branch.TargetOffset;
				// Moving the body end as well keeps the else statements inside this analyzer's
				// body.
				BodyEndOffset = branch.TargetOffset;

				// If there are actually any false statements...
				if (ElseStartOffset < BodyEndOffset)
				{
					// Redirect the currently-active statement block to be our else block
					ActiveStatementBlock = ConditionStatement.FalseStatements;
				}
			}

			base.AnalyzeInnerBranch(branch, innerFlow);
		}

		protected override void AnalyzeConditionalBranch(MsilBranch branch)
		{
			// A second conditional branch to the block end, seen before any true statement, is
			// part of a compound condition.
			if (branch.TargetOffset == BlockEndOffset && ActiveStatementBlock == ConditionStatement.TrueStatements &&
				 ActiveStatementBlock.Count == 0)
			{
				// If the active block is the true-block and the true-block
				// is still empty, this branch is extending our condition.
				Expression conditionExtension = Context.PopExpression();
				// The branch skips the true-block when the extension holds, so the true-block also
				// needs the extension negated, for example "a && !b".
				Condition = Condition && !conditionExtension;
				Context.Advance();
			}
			else
			{
				base.AnalyzeConditionalBranch(branch);
			}
		}

		protected override void AnalyzeLocalBranch(MsilBranch branch)
		{
			// If we're at the end of the true-block, and the branch is pointing beyond the bounds of our block,
			// AND the block we're in has contained the branch's target...
			// We found our general else-block.
			if (Context.CurrentRecord.NextOffset == BodyEndOffset && branch.TargetOffset > BlockEndOffset &&
				(ParentAnalyzer.BlockContains(branch.TargetOffset) || 
				 branch.TargetOffset == ParentAnalyzer.BlockEndOffset))
			{
				// Mark the start of the else block
				ElseStartOffset = BodyEndOffset;
				// Expand the block to include the else block
				BlockEndOffset = branch.TargetOffset;
				BodyEndOffset = branch.TargetOffset;

				// Is the true-block still empty?
				if (ConditionStatement.TrueStatements.Count == 0 && Context.ExpressionCount > 0)
				{
					// It is, so this is a switch expression
					TrueExpression = Context.PopExpression();
				}

				// An else that starts and ends at the same offset leaves the true-block active.
				if (ElseStartOffset < BodyEndOffset)
				{
					ActiveStatementBlock = ConditionStatement.FalseStatements;
				}

				// The branch is consumed here as the else boundary, so it is never recorded as a
				// statement.
				Context.Advance();
			}
			else // It's just some old local branch
			{
				base.AnalyzeLocalBranch(branch);
			}
		}
	}
}
