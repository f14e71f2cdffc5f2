/*
 * Builds a tokenizer with one state whose patterns split grammar-language text into keyword,
 * punctuation, quoted-string and whitespace tokens; the grammar hook is left empty.
 */
using System;
using System.Text.RegularExpressions;
using Melravik.Lexical.Actions;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Used to construct a runtime grammar to parse the "grammar language."
	/// </summary>
	class TokenizerParser : Parser
	{
		protected override Tokenizer CreateTokenizer()
		{
			Tokenizer tokenizer = new Tokenizer();

			// The null second argument is passed as is; every pattern below is registered on this
			// one state.
			TokenizerState defaultState = new TokenizerState("default", null);
			// Literals use culture-sensitive comparison; "goto" is the token name for the
			// two-character sequence =>.
			defaultState.Patterns.Add(new LiteralTokenPattern("literal", "literal", StringComparison.CurrentCulture));
			defaultState.Patterns.Add(new LiteralTokenPattern("regex", "regex", StringComparison.CurrentCulture));
			defaultState.Patterns.Add(new LiteralTokenPattern("goto", "=>", StringComparison.CurrentCulture));
			defaultState.Patterns.Add(new LiteralTokenPattern("open_brace", "{", StringComparison.CurrentCulture));
			defaultState.Patterns.Add(new LiteralTokenPattern("close_brace", "}", StringComparison.CurrentCulture));
			defaultState.Patterns.Add(new LiteralTokenPattern("open_paren", "(", StringComparison.CurrentCulture));
			defaultState.Patterns.Add(new LiteralTokenPattern("close_paren", ")", StringComparison.CurrentCulture));
			defaultState.Patterns.Add(new LiteralTokenPattern("colon", ":", StringComparison.CurrentCulture));
			defaultState.Patterns.Add(new LiteralTokenPattern("comma", ",", StringComparison.CurrentCulture));
			// Whitespace matches one character at a time and carries the Skip option; \s covers
			// spaces, tabs and line breaks.
			defaultState.Patterns.Add(new RegexTokenPattern("whitespace", new Regex("\\s")) { Options = TokenPatternOptions.Skip });
			// Quoted strings are kept, so string_literal tokens reach the grammar.
			defaultState.Patterns.Add(new RegexTokenPattern("string_literal", new Regex("\"((\\\")|[^\"])*\"")));

			tokenizer.States.Add(defaultState);

			return tokenizer;
		}

		/// <summary>
		/// No grammar rules are set up here; only the tokenizer is configured.
		/// </summary>
		protected override void InitializeGrammar()
		{
		}
	}
}
