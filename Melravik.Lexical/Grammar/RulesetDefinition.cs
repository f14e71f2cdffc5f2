using System;
using System.Collections.Generic;
using Melravik.Lexical.Actions;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Represents a set of matching patterns that are combined with other ruleset definitions to form a grammar. Rulesets can be provided with conversion methods and matching token definitions to customize parsing behavior.
	/// </summary>
	/// <seealso cref="GrammarParser"/>
	internal class RulesetDefinition : RulesetElement
	{

		#region Properties

		/// <summary>
		/// The identifier for the type that the <see cref="ResultTag"/> is an alias for.
		/// </summary>
		/// <remarks>This will be <c>null</c> if the <see cref="ResultTag"/> is not an alias for an existing type.</remarks>
		/// <value>The identifier for the type that <see cref="ResultTag"/> refers to.</value>
		/// <example>
		/// If the following ruleset is in a grammar,
		/// <code>
		/// set(Subtraction)
		/// </code>
		/// then <c>Subtraction</c> is the value of <see cref="ResultTag"/> and <see cref="ResultTypeIdentifier"/> is <c>null</c> for that ruleset. If the following ruleset were in the grammar instead,
		/// <code>
		/// set(String System.String)
		/// </code>
		/// then <c>String</c> is the value of <see cref="ResultTag"/> and <c>System.String</c> is the value of <see cref="ResultTypeIdentifier"/> for that ruleset. This distinction is necessary because the resulting token of some ruleset of the grammar may need to be turned into a type específic to the grammar, while others may need to be simple aliases for common types specific to the language the grammar is for.
		/// </example>
		public Identifier ResultTypeIdentifier { get; private set; }

		/// <summary>
		/// The tag used to refer to the source text that matches the ruleset.
		/// </summary>
		/// <value>The syntax tag for the ruleset.</value>
		public string ResultTag { get; private set; }

		/// <summary>
		/// Collection of rule body definitions of the ruleset.
		/// </summary>
		/// <value>The elements that comprise the ruleset.</value>
		public List<RulesetElement> Elements { get; set; }

		/// <summary>
		/// Gets or sets the source text.
		/// </summary>
		/// <value>The source text.</value>
		public string SourceText { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RulesetDefinition"/> class.
		/// </summary>
		/// <param name="resultTag">A value for <see cref="ResultTag"/>.</param>
		/// <exception cref="ArgumentNullException"><c>resultTag == null</c></exception>
		public RulesetDefinition(string resultTag)
		{
			// ResultTag is what Prepare passes to every element and what errors are reported
			// under, so a null tag would spread to every child; it is rejected here instead.
			if (resultTag == null)
				throw new ArgumentNullException ("resultTag");

			ResultTag = resultTag;
			// Elements starts out empty rather than null, so ToString, Prepare and Realize work on
			// a ruleset that has no elements appended yet.
			Elements = new List<RulesetElement> ();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RulesetDefinition"/> class.
		/// </summary>
		/// <param name="resultTag">A value for <see cref="ResultTag"/>.</param>
		/// <param name="resultTypeIdentifier">A value for <see cref="ResultTypeIdentifier"/>.</param>
		/// <exception cref="ArgumentNullException"><c>resultTag == null</c></exception>
		public RulesetDefinition(string resultTag, Identifier resultTypeIdentifier)
			: this (resultTag)
		{
			// When this is left null, Prepare defines no alias and the tag stays a name for a type
			// the grammar itself produces.
			ResultTypeIdentifier = resultTypeIdentifier;
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			// The doubled braces are literal braces in the format string; a ruleset with two
			// elements prints as the tag, an opening brace, each element on its own tab-indented
			// line, and a closing brace.
			return string.Format("{0} {{\n\t{1}\n}}", ResultTag, string.Join("\n\t", Elements));
		}

		/// <summary>
		/// Appends an element to the end of this ruleset.
		/// </summary>
		/// <param name="element">The <see cref="RulesetElement"/> appended to the ruleset.</param>
		/// <exception cref="ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		public void AppendElement(RulesetElement element)
		{
			if (element == null)
				throw new ArgumentNullException ("element");

			Elements.Add (element);
		}

		/// <summary>
		/// Prepares the specified grammar context.
		/// </summary>
		/// <remarks>This only defines an alias if the <see cref="ResultTypeIdentifier"/> is not <c>null</c>.</remarks>
		/// <param name="context">The context.</param>
		/// <param name="resultTag">The result tag.</param>
		public override void Prepare(GrammarContext context, string resultTag)
		{
			// The result tag passed in is ignored; a ruleset always prepares its elements under
			// its own ResultTag.
			Prepare (context);
		}

		/// <summary>
		/// Prepares the specified context.
		/// </summary>
		/// <param name="context">The grammar context towards which to direct all compiling.</param>
		public void Prepare(GrammarContext context)
		{
			// The alias has to be defined before the elements are prepared, because element
			// preparation resolves this tag and would otherwise treat it as a type still to be
			// generated.
			if (ResultTypeIdentifier != null)
			{
				context.DefineAlias(ResultTag, ResultTypeIdentifier.ToString());
			}

			foreach (RulesetElement element in Elements)
			{
				element.Prepare(context, ResultTag);
			}
		}

		/// <summary>
		/// Realizes the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="resultTag">The result tag.</param>
		public override void Realize(GrammarContext context, string resultTag, string scope)
		{
			ArgumentValidation.CheckNullArgument ("context", context);

			foreach (RulesetElement element in Elements)
			{
				try
				{
					// Each element gets this ruleset's own tag as its result tag; the tag passed
					// in by the caller goes into the scope argument.
					element.Realize(context, ResultTag, resultTag);
				}
				catch (Exception error)
				{
					// One element that fails is reported under this ruleset's tag and source text,
					// and the loop goes on, so a single call can report every bad element in the
					// ruleset.
					GrammarError grammarError = new GrammarError(ResultTag, SourceText, error);
					context.Error(grammarError);
				}
			}
		}

		#endregion
	}
}
