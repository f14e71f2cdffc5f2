using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// A built-in type written by its element type alone: void, the primitives, string, object,
    /// native ints and typed references.
    /// </summary>
    internal class PrimitiveTypeSpec : TypeSpec
    {
        /// <summary>
        /// The element type that names the type.
        /// </summary>
        public SignatureElementType elementType;

        public PrimitiveTypeSpec(SignatureElementType elementType)
        {
            this.elementType = elementType;
        }

        /// <summary>
        /// Returns the runtime type the element type names.
        /// </summary>
        internal static Type GetSystemType(SignatureElementType elementType)
        {
            switch (elementType)
            {
                case SignatureElementType.Void: return SystemTypes.Void;
                case SignatureElementType.Boolean: return SystemTypes.Boolean;
                case SignatureElementType.Char: return SystemTypes.Char;
                case SignatureElementType.SByte: return SystemTypes.SByte;
                case SignatureElementType.Byte: return SystemTypes.Byte;
                case SignatureElementType.Int16: return SystemTypes.Int16;
                case SignatureElementType.UInt16: return SystemTypes.UInt16;
                case SignatureElementType.Int32: return SystemTypes.Int32;
                case SignatureElementType.UInt32: return SystemTypes.UInt32;
                case SignatureElementType.Int64: return SystemTypes.Int64;
                case SignatureElementType.UInt64: return SystemTypes.UInt64;
                case SignatureElementType.Single: return SystemTypes.Single;
                case SignatureElementType.Double: return SystemTypes.Double;
                case SignatureElementType.String: return SystemTypes.String;
                case SignatureElementType.TypedByRef: return SystemTypes.TypedReference;
                case SignatureElementType.IntPtr: return SystemTypes.IntPtr;
                case SignatureElementType.UIntPtr: return SystemTypes.UIntPtr;
                case SignatureElementType.Object: return SystemTypes.Object;
                default: throw new ArgumentOutOfRangeException("elementType", elementType, null);
            }
        }

        /// <summary>
        /// Resolves to the type of the corlib that the module's load context mirrors, so the
        /// primitive belongs to the same world as the other types of the signature; the runtime's
        /// own type stands in only when no corlib can be loaded.
        /// </summary>
        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            Type systemType = GetSystemType(this.elementType);
            var cliModule = module as CliModule;
            Type type = cliModule != null ? cliModule.CliAssembly.LoadContext.GetType(systemType.FullName) : null;
            return type ?? systemType;
        }

        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            var spec = other as PrimitiveTypeSpec;
            return spec != null && spec.elementType == this.elementType;
        }
    }
}
