/*
 * Walks the tables of a DIA session one at a time, wrapping each one as a SymbolTable when it also
 * enumerates symbols and as a plain Table otherwise. Current is null until the first MoveNext and
 * again after the end.
 */
using System.Collections.Generic;
using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Enumerates the tables of a session; a table of symbols comes as a <see cref="SymbolTable"/>.
    /// </summary>
    class TableEnumerator : SymbolBase, IEnumerator<Table>
    {
        private readonly IDiaEnumTables diaTables;
        private Table current;

        internal TableEnumerator(IDiaEnumTables diaTables, SymbolSource source)
            : base(source)
        {
            this.diaTables = diaTables;
        }

        public Table Current
        {
            get { return current; }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return current; }
        }

        public bool MoveNext()
        {
            IDiaTable table;
            uint fetched;
            // Asks for a single table. A fetched count other than one marks the end of the tables.
            diaTables.Next(1, out table, out fetched);
            if (fetched != 1)
            {
                current = null;
                return false;
            }

            // A table whose COM object also implements IDiaEnumSymbols holds symbols.
            current = table is IDiaEnumSymbols ? new SymbolTable(table, Source) : new Table(table, Source);
            return true;
        }

        public void Reset()
        {
            diaTables.Reset();
        }

        public void Dispose()
        {
        }
    }
}
