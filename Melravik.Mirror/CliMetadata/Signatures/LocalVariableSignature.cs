/*
 * Holds the ordered list of local variable signatures. Two instances are equal when their
 * variables match pairwise in order. The hash combines the variables by XOR, so it ignores order.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    public class LocalVariableSignature : Signature
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VariableSignature[] variables;

        public LocalVariableSignature(VariableSignature[] variables)
        {
            // Rejecting null here, together with the private setter, keeps Variables non-null for
            // Equals and GetHashCode.
            if (variables == null) throw new ArgumentNullException("variables");
            this.Variables = variables;
        }

        public VariableSignature[] Variables
        {
            get => this.variables;
            private set => this.variables = value;
        }

        public override bool Equals(object obj)
        {
            var spec = obj as LocalVariableSignature;
            if (spec == null) return false;
            var ownVariables = this.Variables;
            var otherVariables = spec.Variables;
            // SequenceEqual compares lengths and then each pair in order using
            // VariableSignature.Equals.
            var equal = ownVariables != null && otherVariables != null && ownVariables.SequenceEqual(otherVariables);
            return equal;
        }

        public override int GetHashCode()
        {
            var ownVariables = this.Variables;
            if (ownVariables == null) return 0;
            var hashCode = 0;
            // XOR makes equal entries cancel out. For example, two identical variables hash to 0,
            // as an empty list does.
            foreach (var item in ownVariables) if (item != null) hashCode ^= item.GetHashCode();
            return hashCode;
        }
    }
}
