using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Melravik.Lexical.Actions;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Defines methods for parsing grammars.
	/// </summary>
	/// <remarks>
	/// This class defines methods for creating a grammar from source text that defines the
	/// grammar.
	/// </remarks>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	internal class GrammarParser : Parser
	{
		private const string RulesetDefinitionBuilderName = "RulesetDefinitionBuilder";

		/// <summary>
		/// Initializes a <see cref="GrammarParser"/> with a context that references the grammar and
		/// expression types.
		/// </summary>
		public GrammarParser()
		{
			// The context must exist before any rule is added, because CreateTokenizer and
			// InitializeGrammar both write tag mappings into it.
			this.Context = new GrammarContext(this.GetType(), null);
			// The assembly reference and the two namespace imports let rule actions resolve types
			// such as Identifier and the expression classes by simple name.
			this.Context.AddAssemblyReference(typeof(Parser).Assembly);
			this.Context.AddNamespaceImport(typeof(GrammarParser).Namespace);
			this.Context.AddNamespaceImport(typeof(Expression).Namespace);
		}

		/// <summary>
		/// The context in which the grammar rules are constructed.
		/// </summary>
		public GrammarContext Context
		{
			get { return this.context; }
			private set { this.context = value; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private GrammarContext context;

		public string AddListRules(string elementTag)
		{
			ReductionRule listRootRule, listElementRule;
			// The root rule yields the list and the element rule appends one item; both must be
			// added or the list tag cannot be reduced.
			this.Context.CreateListRules(elementTag, null, out listRootRule, out listElementRule);

			this.AddReductionRule(listRootRule);
			this.AddReductionRule(listElementRule);

			// The returned tag is the one other rules should reference to consume the whole list.
			return listRootRule.ResultTag;
		}
		
		protected string GetListTag(Type elementType)
		{
			// A type named Identifier gives the tag "$list_Identifier"; the dollar prefix keeps it
			// apart from grammar names taken from the tokens file.
			return String.Format("$list_{0}", elementType.Name);
		}

		protected ReductionRule CreateAliasRule(string elementTag, string resultTag)
		{
			// An alias rule lets a value tagged with elementTag stand wherever resultTag is
			// expected, passing it through unchanged by the identity action.
			return new ReductionRule(resultTag, new[] { new RuleElement(elementTag) }, RuleAction.Identity);
		}

		protected override Tokenizer CreateTokenizer()
		{
			Tokenizer tokenizer = new Tokenizer();
			
			// The resource holds the token patterns; every pattern tag gets a string mapping next,
			// so raw token text is what each terminal yields.
			tokenizer.InitializeFromText(GetResourceStreamReader("Grammar.tokens"));

			//Define the tag mappings for each pattern specified in the tokens file.
			foreach (TokenPattern pattern in tokenizer.GetAllPatterns())
			{
				this.Context.DefineTagMapping(pattern.Tag, typeof(string));
			}

			return tokenizer;
		}

		/// <summary>
		/// Initializes a new reduction rule that will cause construction of a new instance of the
		/// specified type.
		/// </summary>
		/// <param name="elements">The rule elements on which the reduction rule is based.</param>
		/// <param name="resultType">The type of instance that will be constructed by the rule being created.</param>
		/// <param name="resultTag">The tag to assign to the value returned by the rule.</param>
		/// <returns>The reduction rule.</returns>
		public ReductionRule CreateNewObjectRule(RuleElement[] elements, Type resultType, string resultTag = null)
		{
			// With no tag given, the type name becomes the tag, e.g. ListElementBody reduces to
			// "ListElementBody", which the alias rules below rely on.
			if (resultTag == null)
				resultTag = resultType.Name;

			NewObjectRuleSpecifier specifier = new NewObjectRuleSpecifier();

			// The action is created against the context so the constructor arguments can be
			// matched to the element labels such as "elementTag".
			RuleAction action = specifier.CreateAction(this.Context, resultTag, elements);

			ReductionRule rule = new ReductionRule(resultTag, elements, action);

			return rule;
		}

		/// <summary>
		/// Initializes a new reduction rule that will cause a builder method on the specified type.
		/// </summary>
		/// <param name="elements">The rule elements on which the reduction rule is based.</param>
		/// <param name="resultType">The type of instance that will be constructed by the rule being created.</param>
		/// <param name="methodName">The name of the builder method to be invoked when the rule is applied.</param>
		/// <param name="resultTag">The tag to assign to the value returned by the rule.</param>
		/// <returns>The reduction rule.</returns>
		public ReductionRule CreateMethodRule(RuleElement[] elements, Type resultType, String methodName, string resultTag = null)
		{
			if (resultTag == null)
				resultTag = resultType.Name;

			// The method name goes through the Identifier conversion operator, so names like
			// "set_Label" must be a form that conversion accepts.
			MethodCallRuleSpecifier specifier = new MethodCallRuleSpecifier((Identifier) methodName);

			RuleAction action = specifier.CreateAction(this.Context, resultTag, elements);

			ReductionRule rule = new ReductionRule(resultTag, elements, action);

			return rule;
		}
		
		protected override void InitializeGrammar()
		{
			// Primitive rules come first because the later groups reference "name" and
			// "Identifier", which these rules produce.
			CreatePrimitiveRules();

			CreateRulesetDeclarationRules();
			CreateRuleSpecifierRules();
			CreateRuleElementRules();

			CreateReductionRuleBodyRules();
		}

		private void CreateRuleElementRules()
		{
			// A conversion turns a bare name straight into a scalar element body without a
			// separate reduction step.
			this.AddConversion(new ConversionRule("name", typeof(ScalarElementBody).Name, name => new ScalarElementBody((string) name)));

			this.AddReductionRule(CreateAliasRule(typeof(ScalarElementBody).Name, typeof(RuleElementSpecifier).Name));
			
			//ruleElementBody
			//	: name
			//		{ ScalarElementBody.Create((string) _name) }
			//	: list openParen name closeParen
			//		{ ListElementBody.Create((string) _name) }
			//	;

			this.AddReductionRule(CreateNewObjectRule(new[]
														{
															new RuleElement("list"),
															new RuleElement("open_paren"),
															new RuleElement("name", "elementTag"),
															new RuleElement("close_paren")
														},
													   typeof(ListElementBody)));

			this.AddReductionRule(CreateAliasRule(typeof(ListElementBody).Name, typeof(RuleElementSpecifier).Name));

			// Labeled form "label = element": the element labeled "this" is the call target, and
			// the name is passed as the value to the Label property setter.
			this.AddReductionRule(CreateMethodRule(new[]
													{
														new RuleElement("name", "value"),
														new RuleElement("equals"),
														new RuleElement(typeof(RuleElementSpecifier).Name, "this")
													},
												   typeof(RuleElementSpecifier),
												   "set_Label"));

			// Brackets around an element mark it optional by calling SetOptional on the enclosed
			// specifier.
			this.AddReductionRule(CreateMethodRule(new[]
													{
														new RuleElement("open_bracket"),
														new RuleElement(typeof(RuleElementSpecifier).Name, "this"),
														new RuleElement("close_bracket")
													},
												   typeof(RuleElementSpecifier),
												   "SetOptional"));
		}

		private void CreateRuleSpecifierRules()
		{
			//ruleSpecifier
			//	: identity openParen
			//		{ IdentityRuleSpecifier.Create() }
			//	;

			this.AddReductionRule(CreateNewObjectRule(new[]
			                                          	{
			                                          		new RuleElement("identity"),
			                                          		new RuleElement("open_paren")
			                                          	},
			                                          typeof(IdentityRuleSpecifier)));

			this.AddReductionRule(CreateAliasRule(typeof(IdentityRuleSpecifier).Name, typeof(RuleSpecifier).Name));
			
			//ruleSpecifier
			//	: new openParen
			//		{ NewObjectRuleSpecifier.Create() }
			//	;

			this.AddReductionRule(CreateNewObjectRule(new[]
			                                          	{
			                                          		new RuleElement("new"),
			                                          		new RuleElement("open_paren")
			                                          	},
			                                          typeof(NewObjectRuleSpecifier)));

			this.AddReductionRule(CreateAliasRule(typeof(NewObjectRuleSpecifier).Name, typeof(RuleSpecifier).Name));
			
			//ruleSpecifier
			//	: select openParen
			//		{ SelectRuleSpecifier.Create() }
			//	;

			this.AddReductionRule(CreateNewObjectRule(new[]
			                                          	{
			                                          		new RuleElement("select"),
			                                          		new RuleElement("open_paren")
			                                          	},
			                                          typeof(SelectRuleSpecifier)));

			this.AddReductionRule(CreateAliasRule(typeof(SelectRuleSpecifier).Name, typeof(RuleSpecifier).Name));

			//ruleSpecifier
			//	: identifier openParen
			//		{ MethodCallRuleSpecifier.Create((Identifier) _identifier) }
			//	;

			this.AddReductionRule(CreateNewObjectRule(new[]
			                                          	{
			                                          		new RuleElement(typeof(Identifier).Name, "methodIdentifier"),
			                                          		new RuleElement("open_paren")
			                                          	},
			                                          typeof(MethodCallRuleSpecifier)));

			this.AddReductionRule(CreateAliasRule(typeof(MethodCallRuleSpecifier).Name, typeof(RuleSpecifier).Name));

			//rulesetElement
			//	: implicit openParen name closeParen
			//		{ ImplicitRuleBody.Create(_name) }
			//	;

			this.AddReductionRule(CreateNewObjectRule(new[]
			                                          	{
			                                          		new RuleElement("implicit"),
			                                          		new RuleElement("open_paren"),
															new RuleElement("name", "matchTag"),
															new RuleElement("close_paren")
			                                          	},
			                                          typeof(ImplicitRuleBody)));

			this.AddReductionRule(CreateAliasRule(typeof(ImplicitRuleBody).Name, typeof(RulesetElement).Name));
		}

		/// <summary>
		/// A ruleset builds up in a builder tag: the opening rule creates it, AppendElement grows
		/// it one element at a time, and the closing brace turns it into the final definition.
		/// </summary>
		private void CreateRulesetDeclarationRules()
		{
			//rulesetDeclaration
			//	: resultTag openBrace
			//		{ RulesetDefinitionBuilder.Create() }
			//	: resultTag colon identifier openBrace
			//		{ RulesetDefinitionBuilder.Create((Identifier) _identifier) }
			//	;
												
			//rulesetDeclaration
			//	: rulesetDeclaration rulesetElement
			//		{ _rulesetDeclaration.AppendElement(_rulesetElement) }
			//	;

			this.Context.DefineTagMapping(RulesetDefinitionBuilderName, typeof(RulesetDefinition));

			this.AddReductionRule(CreateNewObjectRule(new[]
														{
															new RuleElement("name", "resultTag"),
															new RuleElement("open_brace")
														},
													  typeof(RulesetDefinition),
													  RulesetDefinitionBuilderName));

			this.AddReductionRule(CreateNewObjectRule(new[]
														{
															new RuleElement("name", "resultTag"),
															new RuleElement("colon"),
															new RuleElement(typeof(Identifier).Name, "resultTypeIdentifier"),
															new RuleElement("open_brace")
														},
													  typeof(RulesetDefinition),
													  RulesetDefinitionBuilderName));

			this.AddReductionRule(CreateMethodRule(new[]
                                         	{
                                         		new RuleElement(RulesetDefinitionBuilderName, "this"),
                                         		new RuleElement(typeof(RulesetElement).Name, "element")
                                         	},
				typeof (RulesetDefinition),
				"AppendElement",
				RulesetDefinitionBuilderName));

			// The closing brace ends the ruleset; SelectAction(0) keeps the accumulated builder
			// and drops the brace token.
			this.AddReductionRule(new ReductionRule(typeof(RulesetDefinition).Name,
				new[]
					{
						new RuleElement(RulesetDefinitionBuilderName, "value"),
						new RuleElement("close_brace")
					},
				new SelectAction(0)));
		}

		private void CreatePrimitiveRules()
		{
			// These keywords are aliased to "name" so they can still be used as ordinary names,
			// such as rule tags or labels.
			this.AddReductionRule(CreateAliasRule("new", "name"));
			this.AddReductionRule(CreateAliasRule("implicit", "name"));
			this.AddReductionRule(CreateAliasRule("identity", "name"));
			this.AddReductionRule(CreateAliasRule("select", "name"));
			this.AddReductionRule(CreateAliasRule("literal", "name"));

			//identifier
			//	: name
			//		{ Identifier.Create((string) _name) }
			//	;

			//identifier
			//	: identifier dot name
			//		{$1.AppendName(_name)}
            //  ;

			this.AddConversion(new ConversionRule("name", "Identifier", name => new Identifier((string) name)));

			this.AddReductionRule(CreateMethodRule(new[]
			                                       	{
			                                       		new RuleElement("Identifier", "this"),
			                                       		new RuleElement("dot"),
			                                       		new RuleElement("name", "name")
														},
												   typeof(Identifier),
				"AppendName"));
		}

		private void CreateReductionRuleBodyRules()
		{
			// As with rulesets, a reduction rule body grows in a builder tag that starts from one
			// specifier and gains one element specifier per reduction.
			this.Context.DefineTagMapping("ReductionRuleBuilder", typeof(ReductionRuleBody));

			this.AddReductionRule(CreateNewObjectRule(new[]
			                                          	{
			                                          		new RuleElement(typeof(RuleSpecifier).Name, "specifier")
			                                          	},
			                                          typeof(ReductionRuleBody),
			                                          "ReductionRuleBuilder"));

			this.AddReductionRule(CreateMethodRule(new[]
			                                       	{
			                                       		new RuleElement("ReductionRuleBuilder", "this"),
			                                       		new RuleElement(typeof(RuleElementSpecifier).Name, "elementSpecifier")
			                                       	},
												   typeof(ReductionRuleBody),
				"AppendElementSpecifier",
				"ReductionRuleBuilder"));

			// The closing parenthesis completes the body, and SelectAction(0) passes the builder
			// on as a ruleset element.
			this.AddReductionRule(new ReductionRule(typeof(RulesetElement).Name,
			                         					new[]
			                         						{
			                         							new RuleElement("ReductionRuleBuilder"),
			                         							new RuleElement("close_paren")
			                         						},
			                         					new SelectAction(0)));
		}
	}
}
