using System;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// A reference to a type that is already known. Two references to the same type are equal.
    /// </summary>
    public class BoundTypeReference : TypeReference
    {
        /// <summary>
        /// Initializes a new instance of the BoundTypeReference type.
        /// </summary>
        /// <param name="type">The referenced type.</param>
        public BoundTypeReference(Type type)
        {
            ArgumentValidation.CheckNullArgument("type", type);
            this.BoundType = type;
        }

        /// <summary>
        /// Gets the referenced type.
        /// </summary>
        public Type BoundType { get; private set; }

        public override string TypeName
        {
            get
            {
                return this.BoundType.FullName;
            }
        }

        /// <summary>
        /// Returns the referenced type; the scope is not consulted.
        /// </summary>
        public override Type Resolve(IScope scope)
        {
            return this.BoundType;
        }

        public override bool Equals(object obj)
        {
            var other = obj as BoundTypeReference;

            return other != null && other.BoundType == this.BoundType;
        }

        public override int GetHashCode()
        {
            return this.BoundType.GetHashCode();
        }

        protected override void ValidateCore(CodingContext context)
        {
            return;
        }
    }
}
