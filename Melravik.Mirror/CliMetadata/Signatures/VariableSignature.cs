/*
 * A Param that also carries constraint flags; pinning is one of these flags.
 */
namespace Melravik.Mirror.CliMetadata.Signatures
{
    public class VariableSignature : Param
    {
        public ConstraintFlags constraints = 0;

        public bool IsPinned => this.constraints.HasFlag(ConstraintFlags.Pinned);

        public override bool Equals(object obj)
        {
            var other = obj as VariableSignature;
            if (other == null) return false;

            // Both the inherited Param state and the flags must match.
            var equal = base.Equals(other) && this.constraints == other.constraints;
            return equal;
        }

        public override int GetHashCode()
        {
            // The hash uses only the flags. Equal instances always share flags, so they always
            // share a hash.
            return (int)this.constraints;
        }
    }
}
