/*
 * Exception raised when a token format is missing, carrying a fixed message.
 */
using System;
namespace Melravik.Lexical
{
	public class MissingTokenFormatException : Exception
	{
		public MissingTokenFormatException() : base(Messages.MissingTokenFormatExceptionText)
		{
		}
	}
}
