/*
 * Declares an internal class with no fields, members or behaviour of its own.
 */
namespace Melravik.PeInspector.Reflection
{
    internal class ConstructorDecompilerResult
    {
    }
}
