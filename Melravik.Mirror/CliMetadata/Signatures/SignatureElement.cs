/*
 * Empty base class with only a public parameterless constructor; TypedElement derives from it.
 */
namespace Melravik.Mirror.CliMetadata.Signatures
{
    public class SignatureElement
    {
        public SignatureElement()
        {
        }
    }
}
