using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Melravik.PeInspector.Reflection.Disassembly
{
	/// <summary>
	/// Rebuilds a switch statement from a jump table, giving each case region its own case
	/// analyzer.
	/// </summary>
	internal class MsilSwitchFlowAnalyzer : MsilFlowAnalyzer
	{
		public MsilSwitchFlowAnalyzer(
			MsilFlowAnalyzer parent, 
			int blockStartOffset, int blockEndOffset,
			int bodyStartOffset, int bodyEndOffset,
			Expression condition, Type conditionType,
			MsilBranchTarget[] switchBranchTargets, int? defaultBlockOffset, int[] caseBlockOffsets)
			 : base(parent, blockStartOffset, blockEndOffset, bodyStartOffset, bodyEndOffset)
		{
			if (caseBlockOffsets == null)
				throw new ArgumentNullException("caseBlockOffsets");
			if (condition == null)
				throw new ArgumentNullException("condition");
			if (switchBranchTargets == null)
				throw new ArgumentNullException("switchBranchTargets");

			// The offsets are region boundaries: n+1 entries give n cases, the last entry closing
			// the final case. Analyze reads the first entry, so the array must not be empty.
			CaseBlockOffsets = caseBlockOffsets;

			var switchStatement = new SwitchStatement(null);
			SwitchStatement = switchStatement;

			var binaryExpr = condition as BinaryOperationExpression;

			// Handle our 'optimized' switch expression...
			// Strip away additions or subtractions of our condition by constants
			if (binaryExpr != null)
			{
				var rightInt = binaryExpr.Right as IntegerConstantExpression;
				if (rightInt != null)
				{
					if (binaryExpr.Operator == ExpressionOperator.Addition)
					{
						// In this case, the addition of the constant wants us to actually subtract the constant
						// from the comparison values of our case labels
						CaseLabelAdjustment = -rightInt.TypedValue; 
						condition = binaryExpr.Left;
					}
					else if (binaryExpr.Operator == ExpressionOperator.Subtraction)
					{
						CaseLabelAdjustment = rightInt.TypedValue; 
						condition = binaryExpr.Left;
					}
				}
			}

			Condition = condition;

			var caseFlows = new MsilCaseFlowAnalyzer[caseBlockOffsets.Length - 1];
			for (int i = 0; i < caseFlows.Length; i++)
			{
				int caseStart = caseBlockOffsets[i];
				int caseEnd = caseBlockOffsets[i + 1];

				// The label value is the jump-table index. Several indices sharing one target
				// become stacked labels on the same case.
				var allCaseTargets =
					from target in switchBranchTargets.Select((b, n) => new { Branch = b, LabelValue = n })
					where target.Branch.TargetOffset == caseStart
					select target;
				var caseTargets = allCaseTargets.ToList();
				bool isDefaultCase = false;

				if (defaultBlockOffset != null && caseStart == defaultBlockOffset.Value)
					isDefaultCase = true;

				var caseBlocks = new List<CaseBlock>();
				caseBlocks.AddRange(
					from target in caseTargets
					select new CaseBlock(
						ConstantExpression.FromValue(target.LabelValue + CaseLabelAdjustment).CoerceTo(conditionType)));
				// The default label comes after the explicit labels. Every region needs at least
				// one label, or Last() throws below.
				if (isDefaultCase) 
					caseBlocks.Add(new CaseBlock(NullConstantExpression.Instance));

				switchStatement.CaseBlocks.AddRange(caseBlocks);

				// The case body is recorded into the region's last label, so the stacked labels
				// above it stay empty.
				var caseFlow = new MsilCaseFlowAnalyzer(this, caseStart, caseEnd, caseBlocks.Last());
				caseFlows[i] = caseFlow;
			}
			CaseFlows = caseFlows; 
		}

		public int[] CaseBlockOffsets { get; private set; }
		public int ExitOffset { get { return BlockEndOffset; } }

		public MsilCaseFlowAnalyzer[] CaseFlows { get; private set; }

		public Expression Condition { get; private set; }
		public int CaseLabelAdjustment { get; private set; }

		public SwitchStatement SwitchStatement { get; private set; }

		protected override void AnalyzeInnerBranch(MsilBranch branch, MsilFlowAnalyzer innerFlow)
		{
			if (branch.TargetOffset == ExitOffset)
			{
				// A branch to the switch exit becomes a break statement.
				Context.RecordStatement(new LoopExitStatement(), false);
				Context.Advance();
			}
			else
			{
				base.AnalyzeInnerBranch(branch, innerFlow);
			}
		}

		public override void Analyze()
		{
			// Advance until we hit the beginning of our first case analysis
			int firstCaseOffset = CaseBlockOffsets[0];
			MsilDisassemblyContext context = Context;
			// Records before the first case belong to the dispatch itself and produce no
			// statements.
			while(context.CurrentRecord.Offset < firstCaseOffset)
				context.Advance();

			foreach(MsilCaseFlowAnalyzer caseAnalyzer in CaseFlows)
				// base.Analyze() won't work here because our flow doesn't follow a
				// typical linear if-else paradigm, but we are guarenteed that the 
				// case blocks are sequential/non-overlapping so we do it this way.
				AnalyzeInnerBlock(caseAnalyzer);
		}
	}
}
