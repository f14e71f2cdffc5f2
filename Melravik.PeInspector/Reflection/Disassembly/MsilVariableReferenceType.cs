namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// How an instruction uses a local variable, an argument or a field. Public, as the usage of
    /// the public field dependency.
    /// </summary>
    public enum MsilVariableReferenceType
    {
        Load,
        Store,
        Address
    }
}
