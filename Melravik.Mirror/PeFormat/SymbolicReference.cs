namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// A name for an address: a symbol, an offset from it, and the module that holds it.
    /// </summary>
    public class SymbolicReference
    {
        /// <summary>
        /// A reference to a symbol of the module itself.
        /// </summary>
        public SymbolicReference(string symbolName, long offset)
            : this(symbolName, offset, null)
        {
        }

        public SymbolicReference(string symbolName, long offset, string moduleName)
        {
            this.SymbolName = symbolName;
            this.Offset = offset;
            this.ModuleName = moduleName;
        }

        public string SymbolName { get; private set; }

        public long Offset { get; private set; }

        /// <summary>
        /// The module that exports the symbol, or null for the module itself.
        /// </summary>
        public string ModuleName { get; private set; }
    }
}
