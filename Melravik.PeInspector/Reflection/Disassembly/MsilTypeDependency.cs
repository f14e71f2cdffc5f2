using System;
using System.Reflection;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A dependency on a type definition.
    /// </summary>
    public class MsilTypeDependency : MsilMemberDependency
    {
        public MsilTypeDependency(Module targetModule, int metadataToken, MsilTypeUsage usage, int offset)
            : base(targetModule, metadataToken, offset)
        {
            Usage = usage;
        }

        public MsilTypeUsage Usage { get; private set; }

        /// <summary>
        /// A dependency on the type that defines <paramref name="type"/>: the element type of an
        /// array, by-ref or pointer, and the definition of a generic instance.
        /// </summary>
        public static MsilTypeDependency FromType(Type type, MsilTypeUsage usage, int offset)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            while (type.HasElementType)
                type = type.GetElementType();
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                type = type.GetGenericTypeDefinition();
            return new MsilTypeDependency(type.Module, type.MetadataToken, usage, offset);
        }

        public Type GetTypeDependency()
        {
            return TargetModule.ResolveType(MetadataToken);
        }
    }
}
