using System.IO;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Represents the base type for all source files referenced from a program database (PDB) file.
    /// </summary>
    public unsafe abstract class SourceFileBase
    {
		internal SourceFileBase()
		{
		}

		/// <summary>
		/// Path as recorded in the PDB, which may not exist on this machine.
		/// </summary>
		public abstract string FileName { get; }
		/// <summary>
		/// The caller owns the returned stream and must dispose it.
		/// </summary>
		public abstract Stream GetStream();
    }
}
