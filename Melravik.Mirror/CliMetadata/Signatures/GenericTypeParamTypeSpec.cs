/*
 * Models a generic parameter that belongs to a type, identified by its position. It resolves
 * against the type's generic argument array and prints as "!" plus the index. Equality with
 * another spec is by index only. Matching against a reflection Type also accepts the concrete
 * argument supplied at that position.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    internal class GenericTypeParamTypeSpec : GenericParamTypeSpec
    {
        internal GenericTypeParamTypeSpec(int index)
            : base(index)
        {
        }

        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            // No arguments (null) is no context: the parameter cannot be resolved.
            Type result = genericTypeArgs != null && this.Index < genericTypeArgs.Length ? genericTypeArgs[this.Index] : null;
            // For example, Index 1 with a single type argument yields null, or throws
            // TypeLoadException when throwOnError is set.
            if (result == null && throwOnError) throw new TypeLoadException();
            return result;
        }

        public override string ToString()
        {
            return "!" + this.Index;
        }

        public override bool Equals(object obj)
        {
            var spec = obj as GenericTypeParamTypeSpec;
            if (spec == null) return false;
            var equal = this.Index == spec.Index;
            return equal;
        }

        public override bool Matches(Type type, Module module, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            if (type == null) throw new ArgumentNullException("type");
            // Indexing directly requires genericTypeArguments to be non-null and longer than
            // Index; otherwise this line throws.
            var context = genericTypeArguments[this.Index];
            // A type matches either when it equals the context argument (checked by
            // MemberEqualityComparer.Equal), or when it is an unbound type-level parameter at the
            // same position, which DeclaringType being non-null identifies.
            var matches = MemberEqualityComparer.Equal(context, type) || (type.IsGenericParameter && type.DeclaringType != null && type.GenericParameterPosition == this.Index);
            return matches;
        }

        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            if (ownerModule == null) throw new ArgumentNullException("ownerModule");
            if (other == null) throw new ArgumentNullException("other");
            if (otherModule == null) throw new ArgumentNullException("otherModule");
            var spec = other as GenericTypeParamTypeSpec;
            if (spec == null) return false;
            var equal = this.Index == spec.Index;
            return equal;
        }
    }
}
