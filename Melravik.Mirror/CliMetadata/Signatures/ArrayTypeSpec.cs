/*
 * Holds a general ARRAY type with its shape, as built by SignatureReader.ReadType. Resolving and
 * matching both work through the element type kept as BaseType.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// A general array (ARRAY) with its shape: rank, and the sizes and lower bounds given for the
    /// leading dimensions.
    /// </summary>
    internal class ArrayTypeSpec : SyntheticTypeSpec
    {
        public ArrayTypeSpec(TypeSpec elementType, int rank, int[] sizes, int[] lowerBounds)
            : base(elementType)
        {
            this.Rank = rank;
            this.Sizes = sizes;
            this.LowerBounds = lowerBounds;
        }

        public int Rank { get; private set; }

        public int[] Sizes { get; private set; }

        public int[] LowerBounds { get; private set; }

        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            Type elementType = BaseType.ResolveType(module, throwOnError, genericTypeArgs, genericMethodArgs);
            // Only the rank reaches the resolved type; sizes and lower bounds are dropped. With
            // rank 1 the result is a rank-one multidimensional array, not a zero-based vector, and
            // a null element gives null.
            return elementType == null ? null : elementType.MakeArrayType(this.Rank);
        }

        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            var spec = other as ArrayTypeSpec;
            // Matching compares rank and element type only, so shapes that differ in sizes or
            // bounds still match.
            return spec != null && spec.Rank == this.Rank && BaseType.Matches(ownerModule, spec.BaseType, otherModule);
        }
    }
}
