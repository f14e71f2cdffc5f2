/*
 * Creates a select action from the positions of the matched elements labeled "value", in list
 * order; preparing it generates nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melravik.Lexical.Actions;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Specifies that the rule's value is selected from the matched elements labeled "value".
	/// </summary>
	internal class SelectRuleSpecifier
    : RuleSpecifier
	{

		public override string ToString()
		{
			return "select";
		}

		public override bool Equals(object obj)
		{
			// Every SelectRuleSpecifier equals any other, so the hash comes from the fixed
			// "select" text to stay consistent with Equals.
			SelectRuleSpecifier other = obj as SelectRuleSpecifier;

			if (other == null)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override RuleAction CreateAction(GrammarContext context, string resultTag, IList<RuleElement> elements)
		{
			RuleElement[] elementsArray = elements.ToArray();
			// The lookup gives an empty sequence when no element is labeled "value", so the action
			// then gets no indexes.
			IEnumerable<RuleElement> labeledElements = elementsArray.ToLookup(RuleElement.ToLabel)["value"];
			// Example: elements [a, value b, c, value d] give indexes [1, 3].
			List<int> indexes = new List<int>();

			foreach (RuleElement element in labeledElements)
			{
				int idx = Array.IndexOf(elementsArray, element);
				indexes.Add(idx);
			}

			return new SelectAction(indexes);
		}

		public override void Prepare(GrammarContext context, string resultTag, IList<RuleElementSpecifier> elementSequence)
		{
			// selecting doesn't involve generating anything
		}
	}
}
