namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// A use of another procedure, such as a direct call.
    /// </summary>
    public class NativeProcedureDependency : NativeDependency
    {
        public NativeProcedureDependency(long sourceOffset, long targetOffset, ProcedureUsage usage)
            : base(sourceOffset)
        {
            this.TargetOffset = targetOffset;
            this.Usage = usage;
        }

        public long TargetOffset { get; private set; }

        public ProcedureUsage Usage { get; private set; }
    }
}
