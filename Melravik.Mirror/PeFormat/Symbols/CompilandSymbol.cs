namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Represents a compiland in a program database (PDB) file.
    /// </summary>
    public unsafe class CompilandSymbol : Symbol
    {
		internal CompilandSymbol(Dia2Lib.IDiaSymbol symbol)
			: base(symbol)
		{
		}

		public bool IsEditAndContinueEnabled
		{
			// DIA reports flags as integers; any nonzero value counts as enabled.
			get { return this.DiaSymbol.editAndContinueEnabled != 0; }
		}

		/// <summary>
		/// The lexical parent to the current symbol.
		/// </summary>
		public Symbol LexicalParent
		{
			// Wraps the parent through the shared factory with the same source, so the result may
			// be any Symbol subclass.
			get { return Symbol.FromDiaSymbol(this.DiaSymbol.lexicalParent, this.Source); }
		}

		public uint LexicalParentId
		{
			get { return this.DiaSymbol.lexicalParentId; }
		}

		public string LibraryName
		{
			get { return this.DiaSymbol.libraryName; }
		}

		public string SourceFileName
		{
			get { return this.DiaSymbol.sourceFileName; }
		}

		public SourceFileBase SourceFile
		{
			get 
			{ 
				string sourceFileName = this.SourceFileName;

				if (sourceFileName == null)
					return null;

				// Returns null when the compiland has no source file name. Otherwise the lookup
				// goes through the owning source by name, so the result depends on what that
				// source resolves the name to.
				return this.Source.GetInjectedSourceFile(sourceFileName); 
			}
		}
    }
}
