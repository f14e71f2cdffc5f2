using System;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Represents the base type for all types that are enumeratable as symbols.
    /// </summary>
    public unsafe class SymbolBase
    {
		protected SymbolBase(SymbolSource source)
		{
			// Every symbol wrapper must belong to a source, because lookups and child wrappers go
			// through it.
			if (source == null)
				throw new ArgumentNullException("source");

			this.Source = source;
		}

		public SymbolSource Source
		{
			get;
			private set;
		}
    }
}
