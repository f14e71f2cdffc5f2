using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// An exception that is thrown when an expression fails to resolve a reference to a type within a scope.
	/// </summary>
	public class UnresolvedTypeException : ApplicationException
	{
        /// <summary>
        /// Gets or sets the name of the type that could not be resolved.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _typeName;

        /// <summary>
        /// Gets or sets the name of the type that could not be resolved.
        /// </summary>
        public string TypeName
        {
            get => _typeName;
            private set => _typeName = value;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="UnresolvedTypeException"/> class with a named type.
		/// </summary>
		/// <param name="typeName">The name of the type that could not be resolved.</param>
		public UnresolvedTypeException(string typeName)
			: base("Cannot resolve a reference to a type within the local scope")
		{
			// Null is rejected but an empty name is accepted, so TypeName is never null on a
			// constructed exception.
			if (typeName == null)
			{
				throw new ArgumentNullException("typeName");
			}

			TypeName = typeName;
		}
    }
}
