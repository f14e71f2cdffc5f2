/*
 * Holds the ordered parameter mappings for one constructor to generate, starting out empty.
 */
using System.Collections.Generic;
namespace Melravik.Lexical.Grammar.StubGeneration
{
	internal class ConstructorStub
	{
		public List<ConstructorParameterMapping> ParameterMap { get; private set; }

		public ConstructorStub()
		{
			ParameterMap = new List<ConstructorParameterMapping> ();
		}
	}
}
