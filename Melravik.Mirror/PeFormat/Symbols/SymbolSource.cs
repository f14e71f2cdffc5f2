using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// The symbols loaded for one module or program database file.
    /// </summary>
    public class SymbolSource
    {
        internal SymbolSource(string fileName, IDiaSession session)
        {
            this.FileName = fileName;
            this.Session = session;
        }

        /// <summary>
        /// The module or PDB file the symbols were loaded for.
        /// </summary>
        public string FileName { get; private set; }

        internal IDiaSession Session { get; private set; }

        /// <summary>
        /// The root symbol, which holds the compilands and the public symbols.
        /// </summary>
        public ModuleSymbol GlobalScope
        {
            get { return (ModuleSymbol)Symbol.FromDiaSymbol(Session.globalScope, this); }
        }

        /// <summary>
        /// Returns the source file of the given name stored in the program database, or null.
        /// </summary>
        public SourceFileBase GetInjectedSourceFile(string fileName)
        {
            IDiaEnumInjectedSources sources;
            Session.findInjectedSource(fileName, out sources);
            var enumerator = new InjectedSourceFileEnumerator(sources, this);
            return enumerator.MoveNext() ? enumerator.Current : null;
        }
    }
}
