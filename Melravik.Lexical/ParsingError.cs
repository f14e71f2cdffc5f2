/*
 * Base type through which each parsing error supplies its source text.
 */
using System;

namespace Melravik.Lexical
{
    public abstract class ParsingError
    {
        public abstract String GetSourceText();
    }
}
