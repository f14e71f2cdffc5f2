using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Provides the Mirror implementation of a custom attribute equality comparer.
    /// </summary>
    /// <subsystem>Metadata</subsystem>
    internal partial class CustomAttributeDataComparer : IEqualityComparer<CustomAttributeData>
    {
        /// <summary>
        /// Equal when the constructors are the same member (<see cref="MemberEqualityComparer"/>)
        /// and the constructor and named arguments have equal values, in order.
        /// </summary>
        public bool Equals(CustomAttributeData x, CustomAttributeData y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return MemberEqualityComparer.Equal(x.Constructor, y.Constructor)
                && x.ConstructorArguments.Select(a => a.Value).SequenceEqual(y.ConstructorArguments.Select(a => a.Value))
                && x.NamedArguments.Select(a => a.MemberInfo.Name).SequenceEqual(y.NamedArguments.Select(a => a.MemberInfo.Name))
                && x.NamedArguments.Select(a => a.TypedValue.Value).SequenceEqual(y.NamedArguments.Select(a => a.TypedValue.Value));
        }

        public int GetHashCode(CustomAttributeData obj)
        {
            return obj == null ? 0 : MemberEqualityComparer.Instance.GetHashCode(obj.Constructor.DeclaringType);
        }
    }
}
