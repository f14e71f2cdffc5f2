using Melravik.PeInspector.Properties;
using Melravik.Mirror;
using Melravik.Mirror.Disassembling;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Empty class with no members; the Disassembling and Properties imports are not used here.
    /// </summary>
    internal class CodeGenerator
    {
    }
}
