/*
 * Models a generic parameter that belongs to a method, identified only by its position. It
 * resolves by looking up that position in the method's generic argument array. Equality, hashing
 * and both Matches overloads depend on the index alone. A spec is never equal to a type-level
 * parameter with the same index, because the class check fails.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    internal class GenericMethodParamTypeSpec : GenericParamTypeSpec
    {
        internal GenericMethodParamTypeSpec(int index)
            : base(index)
        {
        }

        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            // No arguments (null) is no context: the parameter cannot be resolved.
            Type result = genericMethodArgs != null && this.Index < genericMethodArgs.Length ? genericMethodArgs[this.Index] : null;
            // An index past the end, a null array or a null entry all give null here. For example,
            // Index 2 with two method arguments returns null, or throws TypeLoadException when
            // throwOnError is set.
            if (result == null && throwOnError) throw new TypeLoadException();
            return result;
        }

        public override string ToString()
        {
            // This follows ILAsm notation, so index 0 prints as "!!0".
            return "!!" + this.Index;
        }

        public override bool Equals(object obj)
        {
            var spec = obj as GenericMethodParamTypeSpec;
            if (spec == null) return false;
            var equal = this.Index == spec.Index;
            return equal;
        }

        public override int GetHashCode()
        {
            // The hash is the index itself, which matches Equals comparing only Index.
            return this.Index;
        }

        public override bool Matches(Type type, Module module, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            if (type == null) throw new ArgumentNullException("type");
            // A non-null DeclaringMethod separates method parameters from type parameters. The
            // generic argument arrays are not consulted here.
            var matches = type.IsGenericParameter && type.DeclaringMethod != null && type.GenericParameterPosition == this.Index;
            return matches;
        }

        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            if (ownerModule == null) throw new ArgumentNullException("ownerModule");
            if (other == null) throw new ArgumentNullException("other");
            if (otherModule == null) throw new ArgumentNullException("otherModule");
            // The modules are only checked for null. The result depends on the class and the index
            // alone.
            var spec = other as GenericMethodParamTypeSpec;
            if (spec == null) return false;
            var equal = this.Index == spec.Index;
            return equal;
        }
    }
}
