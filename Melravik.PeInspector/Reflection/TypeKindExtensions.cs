using System;

namespace Melravik.PeInspector.Reflection
{
    internal static class TypeKindExtensions
    {
        /// <summary>
        /// The kind of the type. Base types are compared by full name, since the type may come
        /// from a metadata-only load context.
        /// </summary>
        public static TypeKind Kind(this Type type)
        {
            if (type.IsInterface)
                return TypeKind.Interface;

            var baseTypeName = type.BaseType == null ? null : type.BaseType.FullName;
            if (baseTypeName == "System.Enum")
                return TypeKind.Enum;
            // System.Enum itself derives from System.ValueType but is a class.
            if (baseTypeName == "System.ValueType" && type.FullName != "System.Enum")
                return TypeKind.Struct;
            if (baseTypeName == "System.MulticastDelegate")
                return TypeKind.Delegate;
            return TypeKind.Class;
        }
    }
}
