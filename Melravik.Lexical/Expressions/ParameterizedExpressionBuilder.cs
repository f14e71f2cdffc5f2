using System;
using System.Collections.Generic;
namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Encapsulates the work of constructing a <see cref="ParameterizedExpression"/>.
	/// </summary>
	public class ParameterizedExpressionBuilder
	{
		public ParameterizedExpressionBuilder()
		{
			// The list starts empty, so a builder that is never given arguments still produces an
			// empty argument list.
			Arguments = new List<Expression>();
		}

		/// <summary>
		/// Gets the arguments to add to the parameterized expression when it is constructed.
		/// </summary>
		/// <value>The arguments to add to the parameterized expression when it is constructed.</value>
		public IList<Expression> Arguments { get; private set; }

		/// <summary>
		/// Adds an argument that the parameterized expression should invoke at evaluation time.
		/// </summary>
		/// <param name="argument">The argument to add.</param>
		/// <exception cref="ArgumentNullException"><c>argument == null</c>.</exception>
		public void AddArgument(Expression argument)
		{
			if (argument == null)
				throw new ArgumentNullException ("argument");

			// Arguments are kept in the order they are added, and that order becomes the order in
			// which the expression evaluates them.
			Arguments.Add(argument);
		}
	}
}
