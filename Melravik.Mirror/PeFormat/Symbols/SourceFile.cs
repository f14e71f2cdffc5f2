using System.IO;
using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Represents a source file referenced from a program database (PDB) file.
    /// </summary>
    public unsafe class SourceFile : SourceFileBase
    {
		internal SourceFile(IDiaSourceFile diaSourceFile)
        {
			_diaSourceFile = diaSourceFile;
        }

		public override string FileName
		{
			get { return _diaSourceFile.fileName; }
		}

		public override Stream GetStream()
		{
			// Opens the recorded path on the local disk; this throws if the file is not present at
			// that absolute path.
			return new FileStream(this.FileName, FileMode.Open, FileAccess.Read);
		}

		IDiaSourceFile _diaSourceFile;
	}
}
