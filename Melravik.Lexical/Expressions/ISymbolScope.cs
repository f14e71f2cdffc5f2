namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// A scope to which symbols of type T can be added.
    /// </summary>
    public interface ISymbolScope<T>
    {
        /// <summary>
        /// Adds the symbol to the scope.
        /// </summary>
        void RegisterSymbol(T symbol);
    }
}
