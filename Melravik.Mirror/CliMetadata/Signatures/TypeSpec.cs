using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// A type as a signature writes it (ECMA-335 II.23.2.12). It resolves against a module and a
    /// generic context, and can be matched against a resolved type or against another signature's
    /// type, which may come from another module.
    /// </summary>
    public abstract class TypeSpec : TypedElement
    {
        protected TypeSpec()
        {
        }

        /// <summary>
        /// Tells whether the spec stands for <paramref name="type"/> in the given generic context.
        /// By default the spec is resolved in that context and compared by identity.
        /// </summary>
        public virtual bool Matches(Type type, Module module, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            if (type == null) throw new ArgumentNullException("type");
            Type resolved = ResolveType(module, false, genericTypeArguments, genericMethodArguments);
            return resolved != null && MemberEqualityComparer.Equal(resolved, type);
        }

        /// <summary>
        /// Tells whether the spec, read in <paramref name="ownerModule"/>, names the same type as
        /// <paramref name="other"/>, read in <paramref name="otherModule"/>. Generic parameters
        /// match by kind and position, without a context.
        /// </summary>
        public abstract bool Matches(Module ownerModule, TypeSpec other, Module otherModule);

        /// <summary>
        /// Gets a value indicating whether the spec names a type without leaving anything to a
        /// generic context.
        /// </summary>
        public virtual bool IsComplete
        {
            get { return true; }
        }
    }
}
