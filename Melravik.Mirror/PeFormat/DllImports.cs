/*
 * Holds the debug-help library file name as a constant for native imports.
 */
namespace Melravik.Mirror.PeFormat
{
    internal static class DllImports
    {
        public const string DebugHelp = "dbghelp.DLL";
    }
}
