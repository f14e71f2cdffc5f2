using System;
using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Provides a way to load program database (PDB) files pointed to by modules (EXE, DLL, SYS, etc.).
    /// </summary>
    public sealed class SymbolProvider
    {
		#region Public Static Members

		static SymbolProvider()
		{
			// Default searches the current directory first, then the public symbol server with no
			// local cache directory.
			string searchPath = MakeSymbolServerSearchPathString(InternetSymbolStoreUrl);
			Default = new SymbolProvider(searchPath);
		}

		public static SymbolProvider Default { get; private set; }

		public static string MakeSymbolServerSearchPathString(string symbolServerUrl, string localSymbolDirectory = null)
		{
			// Builds ".;srv*cache*url". With a null cache this becomes ".;srv**url", which leaves
			// the cache location to the symbol server client.
			string searchPath = string.Format(".;srv*{0}*{1}", localSymbolDirectory, symbolServerUrl);
			return searchPath;
		}

		public static readonly string InternetSymbolStoreUrl = @"http://msdl.microsoft.com/download/symbols";
		/// <summary>
		/// The trailing space is part of the value.
		/// </summary>
		public static readonly string InternetSourceStoreUrl = @"http://referencesource.microsoft.com/symbols ";

		#endregion

		#region Public Instance Members

		public SymbolProvider(string symbolSearchPath)
		{
			// Rejects an empty path as well as null, but reports both as ArgumentNullException.
			if (String.IsNullOrEmpty(symbolSearchPath))
				throw new ArgumentNullException("symbolSearchPath");

			this.SymbolSearchPath = symbolSearchPath;
		}

		public string SymbolSearchPath { get; private set; }

		/// <summary>
		/// Loads the symbols for the specified module and returns a source object that can be used to query the PDB file.
		/// </summary>
		/// <param name="moduleFileName"></param>
		/// <returns></returns>
		public SymbolSource LoadSymbolsForModule(string moduleFileName)
		{
			if (moduleFileName == null)
				throw new ArgumentNullException("moduleFileName");

			IDiaDataSource diaSource = new DiaSourceClass();
			// Looks up the PDB recorded in the module using the search path. A failing HRESULT
			// from this call surfaces as a COMException before any session exists.
			diaSource.loadDataForExe(moduleFileName, this.SymbolSearchPath, null);

			IDiaSession diaSession;
			diaSource.openSession(out diaSession);

			// The name passed in, not the resolved PDB path, is what identifies the source.
			var session = new SymbolSource(moduleFileName, diaSession);
			return session;
		}

		public SymbolSource LoadSymbolFile(string symbolFileName)
		{
			if (symbolFileName == null)
				throw new ArgumentNullException("symbolFileName");

			IDiaDataSource diaSource = new DiaSourceClass();
			// Loads a PDB file directly, so the search path is not used.
			diaSource.loadDataFromPdb(symbolFileName);

			IDiaSession diaSession;
			diaSource.openSession(out diaSession);

			var session = new SymbolSource(symbolFileName, diaSession);
			return session;
		}

		#endregion
	}
}
