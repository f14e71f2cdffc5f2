using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The base class for symbol types.
    /// </summary>
    public abstract class Symbol
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _name;

        /// <summary>
        /// Gets a predicate for testing named symbols.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <returns>A symbol matching function.</returns>
        public static Predicate<Symbol> GetNameMatcher(String name)
        {
            // The name is captured when the predicate is built. Null symbols never match, and a
            // symbol renamed later is tested against its current Name.
            return delegate(Symbol symbol) { return symbol != null && symbol.Name == name; };
        }

        /// <summary>
        /// Initializes an instance of Symbol.
        /// </summary>
        public Symbol(String name)
        {
            // A null name throws here, but the public Name setter can still assign null after
            // construction.
            ArgumentValidation.CheckNullArgument("name", name);
            this.Name = name;
        }

        /// <summary>
        /// Gets the string value of the symbol.
        /// </summary>
        /// <returns>The simple symbol name.</returns>
        public override String ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Gets or sets the symbol name.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }
    }
}
