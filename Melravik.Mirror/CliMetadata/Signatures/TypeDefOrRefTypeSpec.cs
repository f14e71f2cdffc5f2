using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// A class or value type named by a TypeDef, TypeRef or TypeSpec token (CLASS or VALUETYPE).
    /// </summary>
    internal class TypeDefOrRefTypeSpec : TypeSpec
    {
        public TypeDefOrRefTypeSpec(int token, bool isValueType)
        {
            this.Token = token;
            this.IsValueType = isValueType;
        }

        public int Token { get; private set; }

        public bool IsValueType { get; private set; }

        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            Type type = module.ResolveType(this.Token, genericTypeArgs, genericMethodArgs);
            if (type == null && throwOnError) throw new TypeLoadException();
            return type;
        }

        /// <summary>
        /// Equal tokens in one module match at once; otherwise both tokens are resolved, each in its
        /// own module, and the types compared.
        /// </summary>
        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            var spec = other as TypeDefOrRefTypeSpec;
            if (spec == null) return false;
            if (ownerModule == otherModule && spec.Token == this.Token) return true;
            Type type = ResolveType(ownerModule, false, null, null);
            Type otherType = spec.ResolveType(otherModule, false, null, null);
            return type != null && otherType != null && MemberEqualityComparer.Equal(type, otherType);
        }
    }
}
