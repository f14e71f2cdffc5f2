using System;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// A reference to a type by name, resolved against a scope. Two references to the same name
    /// are equal.
    /// </summary>
    public class UnboundTypeReference : TypeReference
    {
        private readonly string _typeName;

        /// <summary>
        /// Initializes a new instance of the UnboundTypeReference type.
        /// </summary>
        /// <param name="typeName">The name of the referenced type.</param>
        public UnboundTypeReference(string typeName)
        {
            ArgumentValidation.CheckNullArgument("typeName", typeName);
            _typeName = typeName;
        }

        public override string TypeName
        {
            get
            {
                return _typeName;
            }
        }

        /// <exception cref="UnresolvedTypeException">The scope does not know the name, or there is no scope.</exception>
        public override Type Resolve(IScope scope)
        {
            Type type = scope == null ? null : scope.ResolveType(this.TypeName);

            if (type == null) throw new UnresolvedTypeException(this.TypeName);

            return type;
        }

        public override bool Equals(object obj)
        {
            var other = obj as UnboundTypeReference;

            return other != null && other.TypeName == this.TypeName;
        }

        public override int GetHashCode()
        {
            return this.TypeName.GetHashCode();
        }

        protected override void ValidateCore(CodingContext context)
        {
            return;
        }
    }
}
