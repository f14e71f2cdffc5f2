/*
 * Walks a DIA symbol enumeration one item at a time and turns each fetched IDiaSymbol into a
 * Symbol through Symbol.FromDiaSymbol with this enumerator's Source. The COM enumerator sits in a
 * ComWrapper and is fetched through DiaSymbolEnum on each call, so a thread other than the creator
 * gets its own interface pointer.
 */
using System.Collections.Generic;
using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
	class SymbolEnumerator : SymbolBase, IEnumerator<Symbol>
	{
		internal SymbolEnumerator(IDiaEnumSymbols diaSymbolEnum, SymbolSource source)
			: base(source)
		{
			_diaSymbolEnum = new ComWrapper<IDiaEnumSymbols>(diaSymbolEnum);
		}

		IDiaEnumSymbols DiaSymbolEnum
		{
			get { return _diaSymbolEnum.Object; }
		}

		ComWrapper<IDiaEnumSymbols> _diaSymbolEnum;

		protected Symbol CreateObject(IDiaSymbol comObject)
		{
			return Symbol.FromDiaSymbol(comObject, this.Source);
		}

		#region IEnumerator<Symbol> Members

		public Symbol Current
		{
			get { return _current; }
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Nothing is released here; the ComWrapper finalizer releases its own pointer.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion

		#region IEnumerator Members

		object System.Collections.IEnumerator.Current
		{
			get { return _current; }
		}

		public bool MoveNext()
		{
			IDiaSymbol result;
			uint fetched;
			DiaSymbolEnum.Next(1, out result, out fetched);

			if (fetched != 1)
			{
				_current = null;
				return false;
			}

			_current = this.CreateObject(result);
			return true;
		}

		public void Reset()
		{
			this.DiaSymbolEnum.Reset();
		}

		Symbol _current;

		#endregion
	}
}
