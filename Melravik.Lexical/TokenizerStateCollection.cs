/*
 * Lists tokenizer states and lets callers look one up by its exact, case-sensitive name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melravik.Lexical
{
    public class TokenizerStateCollection : List<TokenizerState>
    {
        public TokenizerState this[string name] {
            get
            {
                // Linear scan where the first matching state wins and null means no match.
                var state = this.Where(s => s.Name == name).FirstOrDefault();
                return state;
            }
        }
    }
}
