using System.Collections.Generic;
using System.Linq;

namespace Melravik.Lexical
{
    /// <summary>
    /// Represents a collection objects derived from the Melravik.Lexical.TokenizerTransition class.
    /// </summary>
    public class TokenizerTransitionCollection : List<TokenizerTransition>
    {
    }
}
