/*
 * Holds an SZARRAY element, a zero-based single-dimensional vector around the element type kept as
 * BaseType. It resolves by resolving that element and calling MakeArrayType with no rank. It
 * matches only another SzArrayTypeSpec whose element matches.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// A single-dimensional, zero-based array (SZARRAY).
    /// </summary>
    internal class SzArrayTypeSpec : SyntheticTypeSpec
    {
        public SzArrayTypeSpec(TypeSpec elementType)
            : base(elementType)
        {
        }

        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            Type elementType = BaseType.ResolveType(module, throwOnError, genericTypeArgs, genericMethodArgs);
            // A null element resolution passes through as null.
            return elementType == null ? null : elementType.MakeArrayType();
        }

        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            var spec = other as SzArrayTypeSpec;
            // An ArrayTypeSpec of rank 1 never matches here, because the cast fails.
            return spec != null && BaseType.Matches(ownerModule, spec.BaseType, otherModule);
        }
    }
}
