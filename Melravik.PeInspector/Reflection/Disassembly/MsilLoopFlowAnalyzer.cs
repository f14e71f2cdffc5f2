using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace Melravik.PeInspector.Reflection.Disassembly
{
	/// <summary>
	/// Fills a LoopStatement whose condition comes from the conditional branch that closes the loop
	/// block.
	/// </summary>
	internal class MsilLoopFlowAnalyzer : MsilFlowAnalyzer
	{
		public MsilLoopFlowAnalyzer(MsilFlowAnalyzer parentAnalyzer, LoopStatement loopStatement, int blockStartOffset, int blockEndOffset, int bodyStartOffset, int bodyEndOffset) 
			: base(parentAnalyzer, blockStartOffset, blockEndOffset, bodyStartOffset, bodyEndOffset)
		{
			LoopStatement = loopStatement;
			ExtraStatements = new List<Statement>();
		}

		public LoopStatement LoopStatement { get; private set; }
		public List<Statement> ExtraStatements { get; private set; }

		protected override void OnEnterBody()
		{
			base.OnEnterBody();
			// Statements go into the loop body only after the body has been entered.
			ActiveStatementBlock = LoopStatement.Statements;
		}
		protected override void OnExitBlock()
		{
			base.OnExitBlock();

			// The closing conditional branch must have been analyzed before the block ends.
			Debug.Assert(LoopStatement.Condition != null, "Null loop condition");
		}

		protected override void OnExitBody()
		{
			base.OnExitBody();
		}

		protected override void AnalyzeInnerBranch(MsilBranch branch, MsilFlowAnalyzer innerFlow)
		{
			// Loop continues mirror local branches that point to the top of the loop body
			if (branch.TargetOffset == BodyEndOffset)
			{
				Context.RecordStatement(new LoopContinueStatement(), false);
				Context.Advance();
			}
			// Loop breaks mirror local branches that point to the end of the loop block
			else if (branch.TargetOffset == BlockEndOffset)
			{
				Context.RecordStatement(new LoopExitStatement(), false);
				Context.Advance();
			}
			else
			{
				base.AnalyzeInnerBranch(branch, innerFlow);
			}
		}

		protected override void AnalyzeConditionalBranch(MsilBranch branch)
		{
			// The conditional branch at the end of the loop body defines the loop's condition
			if (Context.CurrentRecord.NextOffset == BlockEndOffset)
			{
				Expression conditionExpr = Context.PopExpression();
				// Filter for loop initialization happening in the preheader
				var variableCondition = conditionExpr as BoundVariableReferenceExpression;
				// When the condition is a variable assigned by the last body statement, the
				// assignment is folded into the condition. For example, "t = a < b" followed by a
				// test of t becomes the condition "a < b", and the assignment is removed.
				if (variableCondition != null && LoopStatement.Statements.Count > 0)
				{
					var condInitializer = LoopStatement.Statements.Last() as AssignmentStatement;
					if (condInitializer != null && condInitializer.Variable.Equals(variableCondition))
					{
						conditionExpr = condInitializer.Initializer;
						LoopStatement.Statements.Remove(condInitializer);
					}
				}

				// Coerce the condition to a boolean value
				conditionExpr = conditionExpr.CoerceTo(typeof(bool));

				LoopStatement.Condition = conditionExpr;

				Context.Advance();
			}
			else
			{
				base.AnalyzeConditionalBranch(branch);
			}
		}
	}
}
