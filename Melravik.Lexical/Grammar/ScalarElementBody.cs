using System;
using Melravik.Lexical.Actions;
namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Stores an element of a ruleset containing a single match reference.
	/// </summary>
	internal class ScalarElementBody : RuleElementSpecifier
	{
		#region Properties

		/// <summary>
		/// The tag that indicates the type of tokens to match in the input stream.
		/// </summary>
		/// <value>The tag that identifies what type of tokens to match.</value>
		public string MatchTag { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ScalarElementBody"/> class.
		/// </summary>
		/// <param name="matchTag">The tag that identifies the token type this instance will match.</param>
		/// <exception cref="ArgumentNullException"><c>matchTag == null</c></exception>
		public ScalarElementBody(string matchTag)
		{
			// A scalar element must name a token type, because GetMatchTag returns this tag
			// unchanged.
			ArgumentValidation.CheckNullArgument ("matchTag", matchTag);

			MatchTag = matchTag;
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			return MatchTag;
		}

		/// <summary>
		/// Gets the match tag.
		/// </summary>
		/// <returns>The tag that identifies what type of token can fill this match.</returns>
		public override string GetMatchTag(GrammarContext context)
		{
			// The context is unused; a scalar element's match tag is fixed when it is constructed.
			return MatchTag;
		}

		#endregion
	}
}
