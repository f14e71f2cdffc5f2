using System;
using System.Collections.Generic;
using System.Linq;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.PeInspector.ObjectGraphs;

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    //--------------------------------------------------------------------------------
    // SwitchFlowAnalyzer
    //--------------------------------------------------------------------------------
    internal class SwitchFlowAnalyzer : FlowAnalyzer
    {
        public Int32 ExitOffset
        {
            get
            {
                return base.BlockEndOffset;
            }
        }

        public SwitchStatement SwitchStatement { get; private set; }
        public Dictionary<Int32, Int32> CaseTable { get; private set; }
        public MsilSwitchDefaultFlow DefaultFlow { get; private set; }
        public Expression Condition { get; private set; }
        public Type ConditionType { get; private set; }

        /// <summary>
        /// Strips a constant offset the compiler folds into a switch operand. For "x - 3" it
        /// returns -3 and sets condition to x, so table slot 0 becomes case 3. Any other shape
        /// returns 0 and leaves condition unchanged.
        /// </summary>
        private static Int32 DetermineConditionAdjustment(ref Expression condition)
        {
            var leftTemplate = new ObjectTemplate<Expression>(null);
            var rightTemplate = new ObjectTemplate<ConstantExpression>(null);

            var conditionTemplate =
                 new ObjectTemplate<BinaryOperationExpression>(
                      new PropertyTemplate<Expression>("Left", leftTemplate),
                      new PropertyTemplate<ConstantExpression>("Right", rightTemplate)
                 );

            Boolean matched = conditionTemplate.Inspect(condition);
            Int32 adjust = 0;

            if (matched)
            {
                if (conditionTemplate.CapturedValue.Operator == ExpressionOperator.Addition)
                {
                    // Addition means slot n matches value n - k, so adjust holds +k.
                    adjust = Convert.ToInt32(rightTemplate.CapturedValue.Value);
                    condition = leftTemplate.CapturedValue;
                }
                else if (conditionTemplate.CapturedValue.Operator == ExpressionOperator.Subtraction)
                {
                    adjust = -Convert.ToInt32(rightTemplate.CapturedValue.Value);
                    condition = leftTemplate.CapturedValue;
                }
            }

            return adjust;
        }

        /// <summary>
        /// The body and block ends start at bodyStartOffset and are corrected later by
        /// BuildCaseTable once the case targets are known.
        /// </summary>
        public SwitchFlowAnalyzer(
            FlowAnalyzer parent,
            Int32 blockStartOffset,
            Int32 bodyStartOffset,
            MsilBranchTarget[] switchBranchTargets,
            MsilEvaluationStackEntry conditionStackEntry
        )
            : base(parent, blockStartOffset, bodyStartOffset, bodyStartOffset, bodyStartOffset)
        {
            if (switchBranchTargets == null)
                throw new ArgumentNullException("switchBranchTargets");

            CaseTable = new Dictionary<Int32, Int32>();

            Expression condition = conditionStackEntry.Expression;
            Type conditionType = conditionStackEntry.ExpressionType;
            Int32 adjust = DetermineConditionAdjustment(ref condition);

            SwitchStatement = new SwitchStatement(condition);

            DefaultFlow = new MsilSwitchDefaultFlow(this, bodyStartOffset, this.BodyStartOffset);
            BuildCaseTable(switchBranchTargets, conditionStackEntry);
        }

        public Int32? DefaultCaseStartOffset { get; internal set; }

        /// <summary>
        /// This can be called again for a later switch on the same condition to merge more cases. A
        /// different condition throws, so one table never mixes two operands.
        /// </summary>
        internal void BuildCaseTable(MsilBranchTarget[] switchBranchTargets, MsilEvaluationStackEntry conditionStackEntry)
        {
            Expression condition = conditionStackEntry.Expression;
            Type conditionType = conditionStackEntry.ExpressionType;
            Int32 adjust = DetermineConditionAdjustment(ref condition);

            if (this.Condition == null)
            {
                this.Condition = condition;
                this.ConditionType = conditionType;
            }
            else if (!this.Condition.Equals(condition))
            {
                throw new InvalidOperationException("Cannot add cases if switch condition differs");
            }

            for (Int32 caseNumber = 0; caseNumber < switchBranchTargets.Length; ++caseNumber)
            {
                // Slot index minus adjust gives the case value. With adjust -3, slot 0 is stored
                // under key 3. A key written by a later call overwrites the earlier target.
                this.CaseTable[caseNumber - adjust] = switchBranchTargets[caseNumber].TargetOffset;
            }

            //
            // Get all the start offsets for each case
            //

            Int32[] caseBlockStartOffsets = this.CaseTable.Values.Distinct().ToArray();

            // Sorted ascending, so element 0 is the first case body and Last() is the final case
            // start.
            Array.Sort(caseBlockStartOffsets);

            //
            // Last case start offset is considered a jump scope
            // At a minimum, jumps to after the last case start offset
            // are consider to be jumps directly after the switchstatement
            //

            MsilDecompilationContext context = this.Context;

            // Last() throws when the target array is empty, so a switch needs at least one target.
            Int32 lastCaseStartOffset = caseBlockStartOffsets.Last();
            Int32? possibleLastCaseEndOffset = null; // null means either goto end of switch or go to the end of the switch

            //
            // Iterate each case block to see if they jump to offsets outside of the other cases.
            // If they do, we have to examine the targets and use them as a potential exit offset.
            // Otherwise, the case has to go to the end of the switch.
            //
            // No support for goto statements at the moment
            //

            for (Int32 blockCaseIndex = 1; blockCaseIndex < caseBlockStartOffsets.Length; ++blockCaseIndex)
            {
                // A branch just before a case start that lands at or past the final case start is
                // taken as leaving the switch. The smallest such target wins.
                MsilBranch blockLastNonSwitchExitTransition = 
                    context.GetTransitionJustBefore(caseBlockStartOffsets[blockCaseIndex]) as MsilBranch;

                if (blockLastNonSwitchExitTransition != null &&
                     blockLastNonSwitchExitTransition.TargetOffset >= lastCaseStartOffset)
                {
                    possibleLastCaseEndOffset = possibleLastCaseEndOffset.HasValue ?
                         Math.Min(possibleLastCaseEndOffset.Value, blockLastNonSwitchExitTransition.TargetOffset) :
                         blockLastNonSwitchExitTransition.TargetOffset;
                }
            }

            if (!possibleLastCaseEndOffset.HasValue)
            {
                // When no case jumps out, the switch is taken to end where the block containing
                // the final case ends.
                possibleLastCaseEndOffset = context.GetBlockEnd(lastCaseStartOffset);
            }

            //
            // Update switch block
            //

            var parentConditionAnalyzer = this.ParentAnalyzer as ConditionFlowAnalyzer;

            if (parentConditionAnalyzer != null)
            {
                var parentCondition = parentConditionAnalyzer.Condition as BinaryOperationExpression;

                // An enclosing equality test on the same operand guards this switch, so its bounds
                // are stretched to cover the whole switch and it takes on the SwitchStatement.
                if (parentCondition != null &&
                     parentCondition.Left.Equals(condition) &&
                     parentCondition.Operator.Category == ExpressionOperatorCategory.Equality)
                {
                    // The block end has no setter: a block only grows, its ancestors with it.
                    parentConditionAnalyzer.ExtendBlockTo(possibleLastCaseEndOffset.Value);
                    parentConditionAnalyzer.BodyEndOffset = possibleLastCaseEndOffset.Value;
                    parentConditionAnalyzer.SwitchStatement = this.SwitchStatement;
                }
            }

            //
            // Update self to current best guess
            //

            this.ExtendBlockTo(possibleLastCaseEndOffset.Value);
            this.BodyEndOffset = possibleLastCaseEndOffset.Value;
            // The default flow covers everything from the original body start up to the first case
            // body.
            this.BodyStartOffset = caseBlockStartOffsets[0];

            //
            // Update default case
            //

            this.DefaultFlow.ExtendBlockTo(this.BodyStartOffset);
            this.DefaultFlow.BodyEndOffset = this.BodyStartOffset;
        }

        /// <summary>
        /// A branch to the switch exit is emitted as an exit statement rather than a goto.
        /// </summary>
        protected override void AnalyzeInnerBranch(MsilBranch branch, FlowAnalyzer innerFlow)
        {
            //
            // Get the last case jump and see if it is a
            // "switch exit" branch.
            //

            if (branch.TargetOffset == this.ExitOffset)
            {
                // After a return or a throw (a case that returns through a local, as debug builds
                // compile it, still jumps to the exit) the break could not be reached: none is
                // written.
                var lastStatement = this.Context.Statements.LastOrDefault();
                if (!(lastStatement is ReturnStatement || lastStatement is ThrowStatement))
                    this.Context.RecordStatement(new LoopExitStatement(), false);
                this.Context.Advance();
            }
            else
            {
                base.AnalyzeInnerBranch(branch, innerFlow);
            }
        }

        public override void Analyze()
        {
            //
            // Run the default case analyzer
            //

            this.AnalyzeInnerBlock(this.DefaultFlow);

            //
            // Get all possible offsets (keys) for each case block start offset (value)
            //

            var cases = this.CaseTable.ToLookup(entry => entry.Value, entry => entry.Key);

            //
            // Make offsets and get all the start offsets and analyze them
            //

            var caseOffsetList = cases.Select(entry => entry.Key).ToList();

            // A default that starts where no case does (after the last case, as debug builds
            // place it) is a case region of its own, and the case before it ends there.
            if (this.DefaultCaseStartOffset.HasValue && this.BodyContains(this.DefaultCaseStartOffset.Value) && !caseOffsetList.Contains(this.DefaultCaseStartOffset.Value))
                caseOffsetList.Add(this.DefaultCaseStartOffset.Value);

            Int32[] caseOffsets = caseOffsetList.ToArray();

            Array.Sort(caseOffsets);

            MsilCaseFlowAnalyzer[] caseFlows = new MsilCaseFlowAnalyzer[caseOffsets.Length];

            // Each case body ends where the next distinct start begins. The final one runs to
            // BlockEndOffset.
            for (Int32 caseOffsetIndex = 0; caseOffsetIndex < (caseFlows.Length - 1); ++caseOffsetIndex)
            {
                Int32 blockStartOffset = caseOffsets[caseOffsetIndex];
                Int32 blockEndOffset = caseOffsets[caseOffsetIndex + 1];

                var innerFlow = new MsilCaseFlowAnalyzer(this, blockStartOffset, blockEndOffset);

                caseFlows[caseOffsetIndex] = innerFlow;
            }

            caseFlows[caseFlows.Length - 1] = new MsilCaseFlowAnalyzer(this, caseOffsets.Last(), this.BlockEndOffset);

            //
            // Likewise the condition needed to have entered the case (unconditionally transitioned to the case block start offset)
            //

            for (Int32 caseFlowAnalyzerIndex = 0; caseFlowAnalyzerIndex < caseFlows.Length; ++caseFlowAnalyzerIndex)
            {
                var innerFlow = caseFlows[caseFlowAnalyzerIndex];

                var offsets = cases[innerFlow.BlockStartOffset];

                // The labels that lead to the default case are the gaps of the jump table; the
                // default label covers them.
                if (innerFlow.BlockStartOffset == this.DefaultCaseStartOffset)
                    continue;

                foreach (Int32 caseNumberInOffset in offsets)
                {
                    // Labels are coerced to the condition type so they print as that type rather
                    // than as raw integers.
                    Expression caseExpressionInOffset = MsilDecompiler.CoerceExpression(
                         ConstantExpression.FromValue(caseNumberInOffset), this.ConditionType, this.Context);

                    innerFlow.Labels.Add(caseExpressionInOffset);
                }
            }

            //
            // Likewise run each flow analyzer
            //

            foreach (MsilCaseFlowAnalyzer innerFlow in caseFlows)
            {
                this.AnalyzeInnerBlock(innerFlow);
                CaseBlock innerScope = null;

                foreach (var caseExpressionInOffset in innerFlow.Labels)
                {
                    innerScope = new CaseBlock(caseExpressionInOffset);
                    this.SwitchStatement.CaseBlocks.Add(innerScope);
                }

                // A body that also starts at DefaultCaseStartOffset gets an extra null-labelled
                // block, which stands for default.
                if (this.DefaultCaseStartOffset.HasValue &&
                     innerFlow.BlockStartOffset == this.DefaultCaseStartOffset.Value)
                {
                    innerScope = new CaseBlock((Expression)null);
                    this.SwitchStatement.CaseBlocks.Add(innerScope);
                }

                // Statements go only into the last block created. Earlier labels on the same
                // offset stay empty and fall through into it.
                innerScope.Statements.AddRange(innerFlow.Statements);
            }
        }

        protected override void AnalyzeSwitch(MsilSwitch @switch)
        {
            base.AnalyzeSwitch(@switch);
        }
    }
}
