using System.Collections.Generic;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Holds symbols by name. A name not found among the scope's own symbols is looked up in the
    /// parent scope, so a subscope sees its parent's symbols and can hide them.
    /// </summary>
    public class SymbolScope<T> : ISymbolScope<T>, ISymbolResolver<T> where T : Symbol
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<T> _symbols;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SymbolScope<T> _parent;

        /// <summary>
        /// Initializes a new root scope.
        /// </summary>
        public SymbolScope()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new scope within a parent scope.
        /// </summary>
        /// <param name="parent">The enclosing scope, or null.</param>
        public SymbolScope(SymbolScope<T> parent)
        {
            _symbols = new List<T>();
            _parent = parent;
        }

        /// <summary>
        /// Gets the symbol of the name, or null if neither the scope nor its parents hold one.
        /// Names are matched when looked up, so a renamed symbol is found under its new name.
        /// </summary>
        public T this[string name]
        {
            get
            {
                T symbol = _symbols.Find(Symbol.GetNameMatcher(name));

                return symbol == null && _parent != null ? _parent[name] : symbol;
            }
        }

        /// <summary>
        /// Adds the symbol to this scope.
        /// </summary>
        public void RegisterSymbol(T symbol)
        {
            ArgumentValidation.CheckNullArgument("symbol", symbol);

            _symbols.Add(symbol);
        }
    }
}
