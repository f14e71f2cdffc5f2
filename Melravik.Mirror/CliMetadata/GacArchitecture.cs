/*
 * Names GAC processor architectures; Unspecified is the zero default.
 */
namespace Melravik.Mirror.CliMetadata
{
    public enum GacArchitecture
    {
        Unspecified,
        x86,
        Amd64
    }
}
