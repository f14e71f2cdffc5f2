using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// A parameter, return type, field or local in a signature (ECMA-335 II.23.2.10): its
    /// custom modifiers, whether it is passed by reference, and its type.
    /// </summary>
    public class Param : TypedElement, ICustomModifierContainer
    {
        /// <summary>
        /// An int32 parameter, for the synthetic methods of array types.
        /// </summary>
        public static readonly Param Int32Param = new Param { type = new PrimitiveTypeSpec(SignatureElementType.Int32) };

        /// <summary>
        /// The type, without the by-ref part.
        /// </summary>
        public TypeSpec type;

        /// <summary>
        /// True when the signature writes BYREF before the type.
        /// </summary>
        public bool isByRef;

        public Param()
        {
        }

        public int[] RequiredModifierTokens { get; set; }

        public int[] OptionalModifierTokens { get; set; }

        /// <summary>
        /// Gets a value indicating whether the type is void (a method that returns nothing).
        /// </summary>
        public bool IsVoid
        {
            get
            {
                var primitive = this.type as PrimitiveTypeSpec;
                return !this.isByRef && primitive != null && primitive.elementType == SignatureElementType.Void;
            }
        }

        /// <summary>
        /// Resolves the type, made by-ref when the signature says so.
        /// </summary>
        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            Type resolved = this.type.ResolveType(module, throwOnError, genericTypeArgs, genericMethodArgs);
            return resolved != null && this.isByRef ? resolved.MakeByRefType() : resolved;
        }

        public bool Matches(ParameterInfo parameter, Module module, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            if (parameter == null) throw new ArgumentNullException("parameter");
            Type parameterType = parameter.ParameterType;
            if (parameterType.IsByRef != this.isByRef) return false;
            return this.type.Matches(this.isByRef ? parameterType.GetElementType() : parameterType, module, genericTypeArguments, genericMethodArguments);
        }

        public bool Matches(Module ownerModule, Param other, Module otherModule)
        {
            if (other == null) throw new ArgumentNullException("other");
            return other.isByRef == this.isByRef && this.type.Matches(ownerModule, other.type, otherModule);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Param;
            return other != null && other.isByRef == this.isByRef && object.Equals(other.type, this.type);
        }

        public override int GetHashCode()
        {
            return this.type == null ? 0 : this.type.GetHashCode();
        }
    }
}
