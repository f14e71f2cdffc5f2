using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// A table of a program database session.
    /// </summary>
    public class Table : SymbolBase
    {
        public Table(IDiaTable table, SymbolSource source)
            : base(source)
        {
            this.DiaTable = table;
        }

        internal IDiaTable DiaTable { get; private set; }
    }
}
