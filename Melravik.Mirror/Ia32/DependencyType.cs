namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Describes the type of dependency information.
    /// </summary>
    public enum DependencyType
    {
        /// <summary>
        /// Unknown is the zero default.
        /// </summary>
        Unknown,
        Procedure,
        VariableLoadStore
    }
}
