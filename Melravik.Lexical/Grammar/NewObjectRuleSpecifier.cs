using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Melravik.Lexical.Actions;
using Melravik.Lexical.Expressions;
using Melravik.Lexical.Grammar.StubGeneration;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Specifies that the specified result type will be instantiated with match arguments.
	/// </summary>
	internal class NewObjectRuleSpecifier : InvocationRuleSpecifier
	{

		#region Methods

		public override string ToString()
		{
			return "new";
		}

		/// <summary>
		/// Every NewObjectRuleSpecifier is equal to every other; GetHashCode hashes the constant
		/// "new" to match.
		/// </summary>
		public override bool Equals(object obj)
		{
			NewObjectRuleSpecifier other = obj as NewObjectRuleSpecifier;

			if (other == null)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		protected override IList<MethodBase> GetMethodCandidates(GrammarContext context, string resultTag, string instanceTag)
		{
			Type type = context.ResolveType(resultTag, true);
			// Non-public constructors are included, so a result type can be built through an
			// internal or private constructor.
			ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

			return constructors;
		}

		/// <summary>
		/// Creates the action that constructs the result type from the matched elements.
		/// </summary>
		/// <param name="context">The compilation context.</param>
		/// <param name="resultTag">The result tag.</param>
		/// <param name="elements">The list of elements of this rule that matched some text.</param>
		public override RuleAction CreateAction(GrammarContext context, string resultTag, IList<RuleElement> elements)
		{
			// Passing true to the resolver asks for the type to be found, since the action cannot
			// be created without a concrete type.
			Type type = context.ResolveType(resultTag, true);
			MethodCallBinding constructorBinding = BindMethodBase(context, resultTag, elements);

			// A null binding means no constructor accepts the matched elements. The exception
			// names the type and the elements so the mismatch can be traced.
			if (constructorBinding == null)
			{
				throw new MissingConstructorException(type, elements);
			}

			NewObjectAction action = new NewObjectAction(constructorBinding);
			return action;
		}

		public override void Prepare(GrammarContext context, string resultTag, IList<RuleElementSpecifier> elementSequence)
		{
			// Passing false lets resolution return null, which marks a result type that has not
			// been written yet and needs a stub.
			Type type = context.ResolveType(resultTag, false);

			if (type == null)
			{
				TypeStub stub = context.GetTypeStub(resultTag);

				// Each rule that builds this type adds its own constructor stub, so a type reached
				// by several rules gets one constructor for each rule.
				ConstructorStub constructor = new ConstructorStub();
				stub.Constructors.Add(constructor);

				foreach (RuleElementSpecifier element in elementSequence)
				{
					// Only labeled elements become parameters. An element with no label adds
					// nothing, so a rule without any labels yields a parameterless constructor.
					if (!String.IsNullOrEmpty(element.Label))
					{
						// The label is used both as the parameter name and as the property name,
						// so the generated property takes the label's name and the type of the
						// element's match tag.
						ConstructorParameterMapping ctorMapping = new ConstructorParameterMapping(element.Label, element.GetMatchTag(context), element.Label);
						constructor.ParameterMap.Add(ctorMapping);
					}
				}
			}
		}

		#endregion
	}
}
