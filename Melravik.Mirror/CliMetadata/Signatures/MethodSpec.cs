/*
 * Wraps the generic arguments applied to a method as an array of TypeSpec. Equality compares those
 * arguments in order.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    public class MethodSpec : Signature
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypeSpec[] genericArguments;

        public MethodSpec(TypeSpec[] genericArguments)
        {
            // Rejecting null, with the private setter, keeps GenericArguments non-null afterwards.
            if (genericArguments == null) throw new ArgumentNullException("genericArguments");
            this.GenericArguments = genericArguments;
        }

        public TypeSpec[] GenericArguments
        {
            get => this.genericArguments;
            private set => this.genericArguments = value;
        }

        public override bool Equals(object obj)
        {
            var spec = obj as MethodSpec;
            if (spec == null) return false;
            var arguments = this.GenericArguments;
            var otherArguments = spec.GenericArguments;

            // Each pair is compared with the TypeSpec's own Equals, so a
            // GenericMethodParamTypeSpec matches by index. Arrays of different lengths are
            // unequal.
            var equal = arguments != null && otherArguments != null && arguments.SequenceEqual(otherArguments);
            return equal;
        }
    }
}
