using Melravik.Mirror.PeFormat;
using Melravik.Mirror.PeFormat.Symbols;

namespace Melravik.PeInspector
{
    /// <summary>
    /// What the disassembly of a module's procedures can draw on: the module and, once they have
    /// loaded, its symbols.
    /// </summary>
    internal class PeModuleDisassemblyContext
    {
        /// <summary>
        /// <paramref name="symbols"/> is null while the module's symbols are not loaded or failed
        /// to load.
        /// </summary>
        public PeModuleDisassemblyContext(PeModule module, SymbolSource symbols)
        {
            Module = module;
            Symbols = symbols;
        }

        public PeModule Module { get; private set; }

        public SymbolSource Symbols { get; private set; }
    }
}
