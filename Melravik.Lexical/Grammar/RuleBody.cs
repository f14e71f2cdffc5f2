using Melravik.Lexical.Actions;
using Melravik.Lexical.Expressions;
using System.Reflection.Emit;
namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Stores an element (via polymorphism) for a particular ruleset group.
	/// </summary>
	internal abstract class RuleBody : RulesetElement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RuleBody"/> class.
		/// </summary>
		protected RuleBody()
		{
		}
	}
}
