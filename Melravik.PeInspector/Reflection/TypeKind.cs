namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The kind of a type as C# declares it; namespace pages group their types by it.
    /// </summary>
    public enum TypeKind
    {
        Class,
        Interface,
        Struct,
        Enum,
        Delegate
    }
}
