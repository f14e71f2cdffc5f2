/*
 * Names a plain list of token patterns, adding no behavior.
 */
using System.Collections.Generic;

namespace Melravik.Lexical
{
    public class TokenPatternCollection : List<TokenPattern>
    {
    }
}
