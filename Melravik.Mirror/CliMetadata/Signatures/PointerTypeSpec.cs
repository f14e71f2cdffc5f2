/*
 * Describes a pointer type in a signature by wrapping the pointee's spec, which is passed to the
 * base constructor. Each operation defers to that pointee spec. Resolution builds a reflection
 * pointer type from the resolved pointee. Matching compares the pointee against either a
 * reflection type or another pointer spec. Equality and hashing follow the pointee as well.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    internal class PointerTypeSpec : SyntheticTypeSpec
    {
        public PointerTypeSpec(TypeSpec baseType)
            : base(baseType)
        {
        }

        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            // A missing pointee spec stands for void, so resolution yields void*. Otherwise the
            // pointee resolves with the same module and generic arguments.
            Type baseType = BaseType == null ? SystemTypes.Void : BaseType.ResolveType(module, throwOnError, genericTypeArgs, genericMethodArgs);

            // Can't create a pointer to an unresolved type.
            if (baseType == null)
            {
                // When throwOnError is false, callers get null instead of a TypeLoadException.
                if (throwOnError)
                    throw new TypeLoadException();
                return null;
            }

            Type ret = baseType.MakePointerType();
            return ret;
        }

        public override bool Matches(Type type, Module module, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (!type.IsPointer)
                return false;

            // Pointer-ness is checked first, so GetElementType returns the pointee here; for
            // example, int* yields int for the base comparison.
            bool ret = BaseType.Matches(type.GetElementType(), module, genericTypeArguments, genericMethodArguments);
            return ret;
        }

        public override string ToString()
        {
            return BaseType.ToString() + "*";
        }

        public override bool Equals(object obj)
        {
            PointerTypeSpec spec = obj as PointerTypeSpec;

            if (spec == null)
                return false;

            // object.Equals is used so two specs whose pointees are both null still compare equal.
            bool ret = object.Equals(BaseType, spec.BaseType);
            return ret;
        }

        public override int GetHashCode()
        {
            return BaseType.GetHashCode();
        }

        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            if (ownerModule == null)
                throw new ArgumentNullException("ownerModule");

            if (other == null)
                throw new ArgumentNullException("other");

            if (otherModule == null)
                throw new ArgumentNullException("otherModule");

            PointerTypeSpec spec = other as PointerTypeSpec;
            if (spec == null)
                return false;

            bool ret = BaseType.Matches(ownerModule, spec.BaseType, otherModule);
            return ret;
        }
    }
}
