/*
 * Presents a DIA table as an enumerable sequence of Symbol objects, with each enumeration building
 * a fresh SymbolEnumerator over the same source.
 */
using Dia2Lib;
using System.Collections.Generic;
using System.Collections;

namespace Melravik.Mirror.PeFormat.Symbols
{
   public class SymbolTable : Table, IEnumerable<Symbol>
   {
      public SymbolTable(IDiaTable table, SymbolSource source) : base(table, source)
      {
      }

      new public IEnumerator<Symbol> GetEnumerator()
      {
         // The cast throws InvalidCastException when the wrapped table is not a symbol
         // enumeration.
         return new SymbolEnumerator((IDiaEnumSymbols)DiaTable, Source);
      }

      System.Collections.IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
