/*
 * MethodDefSignature subtype with nothing added; its internal constructor confines creation to
 * this assembly.
 */
namespace Melravik.Mirror.CliMetadata.Signatures
{
    public class MethodRefSignature : MethodDefSignature
    {
        internal MethodRefSignature()
        {
        }
    }
}
