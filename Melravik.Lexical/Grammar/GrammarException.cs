using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// An exception encountered during construction of a grammar.
	/// </summary>
	/// <remarks>
	/// A <see cref="GrammarException"/> is thrown by a <see cref="GrammarParser"/> in response to
	/// encountering invalid syntax in the grammar source text.  Any other error encountered by a
	/// grammar parser in the process of constructing a grammar from the source text is reported
	/// through one or more <see cref="GrammarError"/> diagnostics that are exposed by the thrown
	/// <see cref="GrammarException"/>.
	/// </remarks>
	public class GrammarException : Exception
	{
		/// <summary>
		/// Initializes a <see cref="GrammarException"/> with a set of <see cref="Errors"/> encountered
		/// during parsing of the grammar.
		/// </summary>
		/// <param name="errors">The error diagnostics capturing issues encountered while parsing the
		/// grammar.</param>
		public GrammarException(IEnumerable<GrammarError> errors)
			: base("The grammar contains one or more errors.")
		{
			// The sequence is stored as given, not copied, so a lazily evaluated query is re-run
			// on each enumeration and a null argument becomes a null Errors value.
			this.Errors = errors;
		}

		/// <summary>
		/// Detailed information about errors encountered while constructing a grammar, with one
		/// diagnostic per error.
		/// </summary>
		public IEnumerable<GrammarError> Errors
		{
			// Callers should expect Errors to be null when the exception was built with a null
			// sequence.
			get { return this.errors; }
			private set { this.errors = value; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IEnumerable<GrammarError> errors;
	}
}
