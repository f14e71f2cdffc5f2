namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Looks up symbols of type T by name.
    /// </summary>
    public interface ISymbolResolver<T>
    {
        /// <summary>
        /// Gets the symbol of the name, or null if there is none.
        /// </summary>
        T this[string name] { get; }
    }
}
