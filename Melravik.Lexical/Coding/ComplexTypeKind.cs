namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// The kinds of a type declaration.
    /// </summary>
    public enum ComplexTypeKind
    {
        Class,
        Interface,
        Struct
    }
}
