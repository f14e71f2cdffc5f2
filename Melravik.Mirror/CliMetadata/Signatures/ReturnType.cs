/*
 * Param subtype that adds no members and has a public parameterless constructor.
 */
namespace Melravik.Mirror.CliMetadata.Signatures
{
    public class ReturnType : Param
    {
        public ReturnType()
        {
        }
    }
}
