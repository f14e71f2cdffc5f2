/*
 * Exposes the root PDB symbol's module-wide properties, each read through DiaSymbol on every
 * access, along with its compiland and public-symbol children. The two child lists come from
 * Children, filtered by runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Represents the global PDB symbol, which is the root symbol. There is one instance of this per PDB file.
    /// </summary>
    public unsafe class ModuleSymbol : Symbol
    {
		internal ModuleSymbol(Dia2Lib.IDiaSymbol symbol)
			: base(symbol)
		{
			// Lazy caches only the OfType query object, which is deferred, so the filtering runs
			// again each time Compilands or PublicSymbols is enumerated.
			_compilands = new Lazy<IEnumerable<CompilandSymbol>>(
				() => this.Children.OfType<CompilandSymbol>());
			_publicSymbols = new Lazy<IEnumerable<PublicSymbol>>(
				() => this.Children.OfType<PublicSymbol>());
		}

		public uint Age
		{
			get { return this.DiaSymbol.age; }
		}

		public Guid Guid
		{
			get { return this.DiaSymbol.guid; }
		}

		public bool HasCTypes
		{
			get { return this.DiaSymbol.isCTypes != 0; }
		}

		public bool IsStrippedOfPrivateSymbols
		{
			get { return this.DiaSymbol.isStripped != 0; }
		}

		public MachineType MachineType
		{
			// The raw machine-type number is cast without a check, so a value that has no
			// MachineType member still comes through unchanged.
			get { return (MachineType)this.DiaSymbol.machineType; }
		}

		public uint Signature
		{
			get { return DiaSymbol.signature; }
		}

		public string SymbolsFileName
		{
			get { return DiaSymbol.symbolsFileName; }
		}

		public IEnumerable<CompilandSymbol> Compilands
		{
			get { return _compilands.Value; }
		}

		public IEnumerable<PublicSymbol> PublicSymbols
		{
			get { return _publicSymbols.Value; }
		}

		Lazy<IEnumerable<CompilandSymbol>> _compilands;
        Lazy<IEnumerable<PublicSymbol>> _publicSymbols;
    }
}
