using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// The signature of a TypeSpec row: one type, such as a generic instance or an array.
    /// </summary>
    public class TypeSpecSignature : Signature
    {
        public TypeSpecSignature(TypeSpec type)
        {
            if (type == null) throw new ArgumentNullException("type");
            this.Type = type;
        }

        public TypeSpec Type { get; private set; }

        public Type Resolve(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            return this.Type.ResolveType(module, throwOnError, genericTypeArgs, genericMethodArgs);
        }
    }
}
