/*
 * Declares two abstract steps, Prepare and Realize, each applied to a GrammarContext for a result
 * tag; Realize also takes a scope.
 */
using System.Diagnostics.CodeAnalysis;
using Melravik.Lexical.Actions;
using Melravik.Lexical.Runtime;

namespace Melravik.Lexical.Grammar
{
	abstract class RulesetElement
	{
		#region Methods
		public abstract void Prepare(GrammarContext context, string resultTag);
		public abstract void Realize(GrammarContext context, string resultTag, string scope);
		#endregion
	}
}
