using System.Collections.Generic;
using Melravik.Lexical.Expressions;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// Compares field references by the field's identity (<see cref="MemberEqualityComparer"/>,
    /// so that a field read from metadata matches itself however it was resolved) and by equal
    /// instance expressions.
    /// </summary>
    internal class FieldReferenceEqualityComparer : IEqualityComparer<FieldReferenceExpression>
    {
        public static readonly FieldReferenceEqualityComparer Instance = new FieldReferenceEqualityComparer();

        private FieldReferenceEqualityComparer()
        {
        }

        public bool Equals(FieldReferenceExpression x, FieldReferenceExpression y)
        {
            if (x == null || y == null)
                return x == y;

            return MemberEqualityComparer.Equal(x.Field, y.Field) && object.Equals(x.Instance, y.Instance);
        }

        public int GetHashCode(FieldReferenceExpression obj)
        {
            return obj == null ? 0 : MemberEqualityComparer.Instance.GetHashCode(obj.Field);
        }
    }
}
