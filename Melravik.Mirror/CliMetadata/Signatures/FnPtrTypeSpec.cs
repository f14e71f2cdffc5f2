using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// A function pointer (FNPTR) with the signature of its target. Reflection has no type for
    /// it, so it resolves to IntPtr, as runtime reflection does.
    /// </summary>
    internal class FnPtrTypeSpec : TypeSpec
    {
        public FnPtrTypeSpec(MethodDefSignature signature)
        {
            this.Signature = signature;
        }

        public MethodDefSignature Signature { get; private set; }

        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            return new PrimitiveTypeSpec(SignatureElementType.IntPtr).ResolveType(module, throwOnError, genericTypeArgs, genericMethodArgs);
        }

        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            var spec = other as FnPtrTypeSpec;
            return spec != null && spec.Signature.Matches(ownerModule, this.Signature, otherModule);
        }
    }
}
