namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    /// <summary>
    /// Analyzes the code between a switch instruction and its first case, where compilers put
    /// the jump taken when the selector is out of the table's range: to the default case, or to
    /// the switch's exit when there is none.
    /// </summary>
    internal class MsilSwitchDefaultFlow : FlowAnalyzer
    {
        public MsilSwitchDefaultFlow(SwitchFlowAnalyzer switchFlow, int start, int end)
            : base(switchFlow, start, end, start, end)
        {
            this.SwitchFlow = switchFlow;
        }

        public SwitchFlowAnalyzer SwitchFlow { get; private set; }

        /// <summary>
        /// A jump into the switch's body marks where the default case starts; a jump to the exit
        /// means the switch has no default. Either way the jump writes nothing.
        /// </summary>
        protected override void AnalyzeLocalBranch(MsilBranch branch)
        {
            if (branch.TargetOffset == this.SwitchFlow.ExitOffset)
            {
                this.Context.Advance();
            }
            else if (this.SwitchFlow.BodyContains(branch.TargetOffset))
            {
                this.SwitchFlow.DefaultCaseStartOffset = branch.TargetOffset;
                this.Context.Advance();
            }
            else
            {
                base.AnalyzeLocalBranch(branch);
            }
        }
    }
}
