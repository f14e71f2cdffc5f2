using System;
using System.Diagnostics;
using Melravik.Lexical.Coding;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Builds expression trees representing the construction of a new type instance.
	/// </summary>
	internal class ConstructionBuilder : ParameterizedExpressionBuilder
	{
        /// <summary>
        /// Gets or sets the name of the type to be constructed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _typeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstructionBuilder"/> class.
        /// </summary>
        /// <param name="typeName">The name of the type to be constructed.</param>
        public ConstructionBuilder(string typeName)
		{
			// Null and empty names are both rejected, with an ArgumentNullException even for the
			// empty string.
			if (string.IsNullOrEmpty(typeName))
			{
				throw new ArgumentNullException("typeName");
			}

			TypeName = typeName;
		}

        /// <summary>
        /// Gets or sets the name of the type to be constructed.
        /// </summary>
        public string TypeName
        {
            get => _typeName;
            private set => _typeName = value;
        }

        /// <summary>
        /// Produces a new construction expression from the current state of the builder.
        /// </summary>
        /// <returns><see cref="NewObjectExpression"/> corresponding to the current state of the builder.</returns>
        public NewObjectExpression Build()
		{
			// The type name is kept unresolved here; it is looked up against a scope only later,
			// when the expression is bound.
			var newTypeReference = new UnboundNewObjectExpression(new UnboundTypeReference(TypeName), Arguments);

			return newTypeReference;
		}
	}
}
