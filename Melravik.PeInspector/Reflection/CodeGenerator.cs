/*
 * Declares an internal class that has no fields, members or behaviour.
 */
namespace Melravik.PeInspector.Reflection
{
    internal class CodeGenerator
    {
    }
}
