/*
 * Walks a DIA injected-source enumeration one item at a time and wraps each fetched entry as an
 * InjectedSourceFile. The COM enumerator is held in a ComWrapper and reached through
 * DiaInjectedSourceEnum on every call, so MoveNext and Reset each use the pointer for the calling
 * thread.
 */
using System.Collections.Generic;
using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
	class InjectedSourceFileEnumerator  : SymbolBase, IEnumerator<InjectedSourceFile>
	{
		internal InjectedSourceFileEnumerator(IDiaEnumInjectedSources diaSymbolEnum, SymbolSource source)
			: base(source)
		{
			_diaInjectedSourceEnum = new ComWrapper<IDiaEnumInjectedSources>(diaSymbolEnum);
		}

		IDiaEnumInjectedSources DiaInjectedSourceEnum
		{
			get { return _diaInjectedSourceEnum.Object; }
		}

		ComWrapper<IDiaEnumInjectedSources> _diaInjectedSourceEnum;

		protected InjectedSourceFile CreateObject(IDiaInjectedSource comObject)
		{
			return new InjectedSourceFile(comObject);
		}

		#region IEnumerator<InjectedSourceFile> Members

		public InjectedSourceFile Current
		{
			get { return _current; }
		}

		#endregion

		#region IDisposable Members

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
			IDiaInjectedSource result;
			uint fetched;
			DiaInjectedSourceEnum.Next(1, out result, out fetched);

			// Any count other than one, including zero at the end, ends the walk and clears
			// Current.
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
			this.DiaInjectedSourceEnum.Reset();
		}

		InjectedSourceFile _current;

		#endregion
	}
}
