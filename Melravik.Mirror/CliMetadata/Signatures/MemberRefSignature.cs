/*
 * Abstract Signature subtype that adds no members; only subclasses can construct it.
 */
namespace Melravik.Mirror.CliMetadata.Signatures
{
    public abstract class MemberRefSignature : Signature
    {
        protected MemberRefSignature()
        {
        }
    }
}
