using System.Collections.Generic;
using Melravik.Lexical.Coding;
using Melravik.Mirror.Ia32;

namespace Melravik.PeInspector.Native
{
	/// <summary>
	/// The result of decompiling one native procedure: the procedure and its statements in
	/// instruction order.
	/// </summary>
	public class NativeProcedureDecompilation
	{
		public NativeProcedureDecompilation(NativeProcedureInfo procedure, IList<Statement> statements)
		{
			this.Procedure = procedure;
			this.Statements = statements;
		}

		public NativeProcedureInfo Procedure { get; private set; }

		public IList<Statement> Statements { get; private set; }
	}
}
