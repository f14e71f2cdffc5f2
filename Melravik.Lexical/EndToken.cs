/*
 * Represents end of input as a zero-length token at one location.
 */
namespace Melravik.Lexical
{
	public class EndToken : SourceToken
	{
		public EndToken(SourceLocation location)
			: base("$end", string.Empty, new SourceRange(location, location), null, null, null)
		{
		}
	}
}
