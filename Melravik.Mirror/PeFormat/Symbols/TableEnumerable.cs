/*
 * Enumerates the tables of the source's DIA session, wrapping them through a TableEnumerator that
 * shares the same SymbolSource.
 */
using System.Collections.Generic;
using System.Collections;
using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
   internal class TableEnumerable : SymbolBase, IEnumerable<Table>
   {
      public TableEnumerable(SymbolSource source)
         : base(source)
      {
      }

      new public IEnumerator<Table> GetEnumerator()
      {
         IDiaEnumTables tables;
         // Each GetEnumerator call asks the session for its own table enumeration.
         Source.Session.getEnumTables(out tables);

         return new TableEnumerator(tables, Source);
      }

      System.Collections.IEnumerator IEnumerable.GetEnumerator()
      {
         // Non-generic callers receive the same typed enumerator.
         return GetEnumerator();
      }
   }
}
