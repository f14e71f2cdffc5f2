using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Functions of the Windows debug help library (dbghelp.dll).
    /// </summary>
    public static class DebugHelper
    {
        [DllImport(DllImports.DebugHelp, CharSet = CharSet.Unicode, EntryPoint = "UnDecorateSymbolName")]
        private static extern int UnDecorateSymbolName(String DecoratedName, StringBuilder UnDecoratedName, int UndecoratedLength, int Flags);

        /// <summary>
        /// Turns a decorated C++ name such as "?Add@@YAHHH@Z" into its declaration. Returns the name
        /// unchanged when it cannot be undecorated, or where dbghelp.dll is missing (any system but
        /// Windows).
        /// </summary>
        public static string UndecorateSymbolName(string decoratedName, UndecorateOptions options)
        {
            if (decoratedName == null)
                throw new ArgumentNullException(nameof(decoratedName));

            const int NAME_SIZE = 1024;
            var name = new StringBuilder(NAME_SIZE);
            try
            {
                var length = UnDecorateSymbolName(decoratedName, name, name.Capacity, (int)options);
                return length == 0 ? decoratedName : name.ToString();
            }
            catch (DllNotFoundException)
            {
                return decoratedName;
            }
            catch (EntryPointNotFoundException)
            {
                return decoratedName;
            }
        }
    }
}
