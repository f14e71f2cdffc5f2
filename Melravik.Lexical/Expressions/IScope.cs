using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Resolves the names an expression refers to and holds the values of its variables. Compiled
    /// expressions call ResolveVariable and GetValue by name, so neither may be overloaded.
    /// </summary>
    public interface IScope
    {
        /// <summary>
        /// Resolves a variable by name.
        /// </summary>
        /// <returns>The variable, or null if the name is unknown.</returns>
        Variable ResolveVariable(string name);

        /// <summary>
        /// Gets the current value of a variable of the scope.
        /// </summary>
        object GetValue(Variable variable);

        /// <summary>
        /// Resolves a type by name.
        /// </summary>
        /// <returns>The type, or null if the name is unknown.</returns>
        Type ResolveType(string typeName);
    }
}
