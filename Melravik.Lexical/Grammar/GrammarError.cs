using System;
using System.Diagnostics;
using System.Linq;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// A diagnostic containing information about errors occurring during grammar construction.
	/// </summary>
	/// <remarks>
	/// An error occurring while using a <see cref="GrammarParser"/> instance wherein the source text
	/// indicates an invalid usage thereof (such as invalid syntax in the grammar source text) does not
	/// result in a <see cref="GrammarError"/>; instead, a <see cref="GrammarException"/> is thrown.
	/// If a grammar is constructed by hand without using a <see cref="GrammarParser"/>, it is possible
	/// to defer exception handling so that multiple errors are detected over several passes of grammar
	/// construction instead of causing an exception to be thrown.
	/// 
	/// A <see cref="GrammarError"/> diagnostic exposes information about the declaration of the ruleset
	/// or rule that caused the error.  If a parser is built on the grammar being constructed, the error
	/// will also prevent construction of the parser from the grammar.
	/// </remarks>
	public sealed class GrammarError
	{
		/// <summary>
		/// The tag identifying the precede expression (a concatenation of precede or reduction expressions) or
		/// rule (a reduction rule) being evaluated.
		/// </summary>
		public string RulesetTag
		{
			get { return this.rulesetTag; }
			private set { this.rulesetTag = value; }
		}
		/// <summary>
		/// The backing fields are hidden from the debugger so each value shows once, through its
		/// property, rather than twice.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string rulesetTag;

		/// <summary>
		/// The text of the precede expression or rule being evaluated.
		/// </summary>
		public string RulesetText
		{
			get { return this.rulesetText; }
			private set { this.rulesetText = value; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string rulesetText;

		/// <summary>
		/// The exception that was caught during construction of the expression or rule.
		/// </summary>
		public Exception Exception
		{
			get { return this.exception; }
			private set { this.exception = value; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Exception exception;

		/// <summary>
		/// Initializes a <see cref="GrammarError"/> diagnostic for an error encountered while parsing
		/// the ruleset or reduction rule identified by the specified tag.
		/// </summary>
		/// <param name="rulesetTag">The tag identifying the precede or reduction expression (a concatenation of
		/// one or more precede or reduction rules) or reduction rule being evaluated when the exception occurred.</param>
		/// <param name="rulesetText">The text of the precede or reduction expression or reduction rule being evaluated
		/// when the exception occurred.</param>
		/// <param name="exception">The exception that was caught during parsing of the
		/// precede/reduction expression or reduction rule.</param>
		public GrammarError(string rulesetTag, string rulesetText, Exception exception)
		{
			// Only the exception is required; the tag and text may be null, so readers of a
			// diagnostic must tolerate a missing ruleset tag or text.
			ArgumentValidation.CheckNullArgument("exception", exception);
			// The exception is stored before the tag and text so that a null exception throws
			// before any field is set, leaving no half-built diagnostic.
			this.Exception = exception;
			this.RulesetTag = rulesetTag;
			this.RulesetText = rulesetText;
		}
	}
}
