using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Melravik.Lexical;
using Melravik.Lexical.Actions;
using Melravik.Lexical.Runtime;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Represents specifications for executing an action during reduction to establish the ruleset's result tag.
	/// </summary>
	class ReductionRuleBody : RuleBody
	{
		#region Construction
		/// <summary>
		/// Constructs a new <see cref="ReductionRuleBody"/>
		/// </summary>
		/// <param name="specifier">The <see cref="RuleSpecifier"/> that specifies the ruleset's dispatch tag and its execution policies</param>
		public ReductionRuleBody(RuleSpecifier specifier)
		{
			ArgumentValidation.CheckNullArgument("specifier", specifier);

			this.Specifier = specifier;
			this.ElementSpecifiers = new List<RuleElementSpecifier>();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns a <see cref="String"/> that represents the current <see cref="ReductionRuleBody"/>.
		/// </summary>
		/// <seealso cref="Object.ToString()"/>
		public override string ToString()
		{
			// ElementSpecifiers is a List, so this prints the list's type name rather than its
			// items.
			return string.Format("{0}({1})", this.Specifier, this.ElementSpecifiers);
		}
		/// <summary>
		/// Appends a <see cref="RuleElementSpecifier"/> to the <see cref="ReductionRuleBody"/>.
		/// </summary>
		/// <param name="elementSpecifier">The <see cref="RuleElementSpecifier"/> to append.</param>
		public void AppendElementSpecifier(RuleElementSpecifier elementSpecifier)
		{
			if (elementSpecifier == null) throw new ArgumentNullException("elementSpecifier");
			this.ElementSpecifiers.Add(elementSpecifier);
		}

		/// <summary>
		/// Runs before Realize; the specifier sees the element list as it stands at this point, so
		/// elements must be appended first.
		/// </summary>
		public override void Prepare(GrammarContext context, string resultTag)
		{
			ArgumentValidation.CheckNullArgument("context", context);

			// The specifier receives the live list rather than a copy, so changes it makes are
			// visible to Realize.
			this.Specifier.Prepare(context, resultTag, this.ElementSpecifiers);
		}

		public override void Realize(GrammarContext context, string resultTag, string scope)
		{
			ArgumentValidation.CheckNullArgument("context", context);

			// Elements keep the order of ElementSpecifiers, which the action relies on to map
			// parameters by position.
			List<RuleElement> elements = new List<RuleElement>();
			// Built per element but never passed on from this method; an element equal to an
			// earlier one overwrites its range.
			Dictionary<RuleElement, SourceRange> elementMappings = new Dictionary<RuleElement, SourceRange>();
			foreach (RuleElementSpecifier elementSpecifier in this.ElementSpecifiers)
			{
				RuleElement element = elementSpecifier.ToElement(context);
				elements.Add(element);

				SourceRange sourceRange = context.GetSourceRangeOf(elementSpecifier);
				elementMappings[element] = sourceRange;
			}

			// The action is created only after every element exists, so it can bind to the
			// complete element list.
			RuleAction action = this.Specifier.CreateAction(context, resultTag, elements);

			ReductionRule resultRule = new ReductionRule(resultTag, elements, action, scope);
			context.AddRule(resultRule, this);

			// With a null or empty scope only the main rule is added; otherwise a second rule
			// reduces the result tag to the scope tag unchanged.
			if (!string.IsNullOrEmpty(scope))
			{
				// Add the "identity" rules for scoped tokens.
				ReductionRule skipRule = new ReductionRule(scope, new RuleElement[] { new RuleElement(resultTag) }, RuleAction.Identity);
				context.AddRule(skipRule, this);
			}
		}
		#endregion

		#region Fields
		/// <summary>
		/// Specifies the <see cref="RuleSpecifier">rule</see> for dispatching to the <see cref="ReductionRuleBody"/>.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RuleSpecifier FSpecifier;
		/// <summary>
		/// Specifies the list of "left-hand" elements for a reduction.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<RuleElementSpecifier> FElementSpecifiers;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the <see cref="RuleSpecifier"/> that represents the dispatch rule for the ruleset.
		/// </summary>
		public RuleSpecifier Specifier
		{
			get { return FSpecifier; }
			private set { FSpecifier = value; }
		}
		/// <summary>
		/// Gets a generic list of <see cref="RuleElementSpecifier"/> objects to use to map parameters to the action.
		/// </summary>
		public List<RuleElementSpecifier> ElementSpecifiers
		{
			get { return FElementSpecifiers; }
			private set { FElementSpecifiers = value; }
		}
		#endregion
	}
}
