using System.Collections.Generic;
using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// A symbol of a program database (PDB) file. <see cref="FromDiaSymbol"/> makes the subclass
    /// that fits the symbol's kind.
    /// </summary>
    public unsafe class Symbol
    {
        protected Symbol(IDiaSymbol symbol)
        {
            this.DiaSymbol = symbol;
        }

        internal IDiaSymbol DiaSymbol { get; private set; }

        /// <summary>
        /// The symbol source the symbol was read from.
        /// </summary>
        public SymbolSource Source { get; private set; }

        /// <summary>
        /// The name to show: the undecorated name, else the name; never null.
        /// </summary>
        public string PrincipalName
        {
            get { return DiaSymbol.undecoratedName ?? DiaSymbol.name ?? string.Empty; }
        }

        /// <summary>
        /// The symbols the symbol holds, read anew on each enumeration.
        /// </summary>
        public IEnumerable<Symbol> Children
        {
            get
            {
                IDiaEnumSymbols children;
                DiaSymbol.findChildren(SymTagEnum.SymTagNull, null, 0, out children);
                var enumerator = new SymbolEnumerator(children, Source);
                while (enumerator.MoveNext())
                    yield return enumerator.Current;
            }
        }

        /// <summary>
        /// Wraps a DIA symbol by its kind: the executable, a compiland, a public symbol, or else a
        /// plain <see cref="Symbol"/>.
        /// </summary>
        internal static Symbol FromDiaSymbol(IDiaSymbol diaSymbol, SymbolSource source)
        {
            Symbol symbol;
            switch ((SymTagEnum)diaSymbol.symTag)
            {
                case SymTagEnum.SymTagExe: symbol = new ModuleSymbol(diaSymbol); break;
                case SymTagEnum.SymTagCompiland: symbol = new CompilandSymbol(diaSymbol); break;
                case SymTagEnum.SymTagPublicSymbol: symbol = new PublicSymbol(diaSymbol); break;
                default: symbol = new Symbol(diaSymbol); break;
            }

            symbol.Source = source;
            return symbol;
        }
    }
}
