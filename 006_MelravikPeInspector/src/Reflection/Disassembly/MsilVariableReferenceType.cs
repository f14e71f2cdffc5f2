namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// How an instruction uses a local variable, an argument or a field.
    /// </summary>
    internal enum MsilVariableReferenceType
    {
        Load,
        Store,
        Address
    }
}
