namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Describes the type of usage of a procedure.
    /// </summary>
    public enum ProcedureUsage
    {
        /// <summary>
        /// Call is the only usage, with value 0.
        /// </summary>
        Call
    }
}
