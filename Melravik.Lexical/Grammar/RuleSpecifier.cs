using System.Collections.Generic;
using Melravik.Lexical.Actions;
namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Stores the method by which a rule's resulting value is determined.
	/// </summary>
	internal abstract class RuleSpecifier
	{
		#region Methods

		/// <summary>
		/// Creates an action to be performed in the implementation of the parser.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="resultTag">The result tag.</param>
		/// <param name="elements">The elements.</param>
		public abstract RuleAction CreateAction(GrammarContext context, string resultTag, IList<RuleElement> elements);

		/// <summary>
		/// Prepares the rule for compiling.
		/// </summary>
		/// <param name="context">The context with the grammar and stub declarations.</param>
		/// <param name="resultTag">The result tag.</param>
		/// <param name="elementSequence">The element sequence that comprises the rule body.</param>
		public abstract void Prepare(GrammarContext context, string resultTag, IList<RuleElementSpecifier> elementSequence);

		#endregion
	}
}
