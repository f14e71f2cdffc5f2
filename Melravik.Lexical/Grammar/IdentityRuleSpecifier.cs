using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Melravik.Lexical.Actions;
using Melravik.Lexical.Expressions;
using Expression = Melravik.Lexical.Expressions.Expression;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// A rule specifier stipulating that the rule being specified should return the first element of the rule
	/// unmodified.
	/// </summary>
	internal class IdentityRuleSpecifier : RuleSpecifier
	{
		/// <summary>
		/// Returns a <see cref="String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Every instance carries no state, so a fixed string is enough to describe it.
			return "identity";
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash comes from the fixed string, so all instances share one hash code, in
			// keeping with Equals treating any two instances as equal.
			return this.ToString().GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="IdentityRuleSpecifier"/>.
		/// </summary>
		/// <param name="obj">The <see cref="Object"/> to compare with the current <see cref="IdentityRuleSpecifier"/> for equality.</param>
		/// <returns>
		/// true if the specified <see cref="Object"/> is equal to the current <see cref="IdentityRuleSpecifier"/>; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Any IdentityRuleSpecifier equals any other because the type holds no state; a
			// derived type would also compare equal.
			return obj is IdentityRuleSpecifier;
		}

		public override RuleAction CreateAction(GrammarContext context, string resultTag, IList<RuleElement> elements)
		{
			// The result is always the shared identity action, whatever the tag or elements, so
			// the rule's first element is returned unchanged.
			return RuleAction.Identity;
		}

		/// <summary>
		/// Prepares the specifier for inclusion in a rule.
		/// </summary>
		/// <remarks>
		/// When a rule specifier is included in the <see cref="Melravik.Lexical.Grammar.ReductionRule"/> currently
		/// being constructed, it may need to be prepared using the list of <see cref="Melravik.Lexical.Grammar.RuleElementSpecifier"/>
		/// instances making up the rule.  The validity of the rule or the specified parameters may depend on
		/// properties of the rule element specifiers appearing before the rule specifier in the rule.
		/// </remarks>
		/// <param name="resultTag">The tag that will be assigned to the rule result.</param>
		/// <param name="elementSequence">The rule element specifiers comprising the rule that includes the
		/// built-in rule specifier being configured.</param>
		public override void Prepare(GrammarContext context, string resultTag, IList<RuleElementSpecifier> elementSequence)
		{
			//Intentionally empty.
		}
	}
}
