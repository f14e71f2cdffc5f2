using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Melravik.Lexical.Coding;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Represents an anonymous method by its typed parameters and statement body; it can only be
	/// compiled or inspected, never evaluated directly.
	/// </summary>
	public class AnonymousMethodExpression : Expression
	{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<TypedVariable> _parameters;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IEnumerable<Statement> _body;
        /// <summary>
        ///     Gets or sets the list of variables that specifiy input parameters for the anonymous method.
        /// </summary>
        public IList<TypedVariable> Parameters
        {
            get => _parameters;
            private set => _parameters = value;
        }

        /// <summary>
        /// Gets or sets the body of the anonymous method.
        /// </summary>
        /// <value>The body.</value>
        public IEnumerable<Statement> Body
        {
            get => _body;
            private set => _body = value;
        }

        /// <summary>
        ///     Initializes a new <see cref="AnonymousMethodExpression" /> instance with parameters and body of expression.
        /// </summary>
        /// <param name="parameters">
        ///     The list of parameters for the anonymous method.
        /// </param>
        /// <param name="body">The body of the expression.</param>
        public AnonymousMethodExpression(IList<TypedVariable> parameters, IEnumerable<Statement> body)
        {
            if (body == null) {
				throw new ArgumentNullException("body");
			}

			if (parameters == null) {
				throw new ArgumentNullException("parameters");
			}

			Body = body;
			// The parameters are wrapped read-only so callers cannot change them after
			// construction, though the caller's list can still change underneath the wrapper.
			Parameters = new ReadOnlyCollection<TypedVariable>(parameters);
        }

        /// <summary>
        ///     Evaluates whether the two objects are representing the same value.
        /// </summary>
        /// <param name="obj">The other object to evaluate.</param>
        /// <returns>
        ///     A value indicating whether the objects are equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            var lambda = obj as AnonymousMethodExpression;
            if (lambda == null) {
				return false;
			}

			// The body and the parameters are both compared element by element in order, so two
			// bodies built as separate sequences with the same statements compare equal.
			var result = Body.SequenceEqual(lambda.Body) && Parameters.SequenceEqual(lambda.Parameters);

			return result;
        }

        /// <summary>
        ///     Gets the hash code for this expression.
        /// </summary>
        /// <returns>A hash code for the content of the expression.</returns>
        public override int GetHashCode()
        {
            // Hashing only the body keeps this consistent with Equals, because equal expressions
            // always have equal bodies.
            var result = Body.Aggregate(0, (hash, statement) => unchecked(hash * 31 + (statement == null ? 0 : statement.GetHashCode())));
			return result;
        }

        /// <summary>
        ///     Anonymous methods cannot be evaluated.
        /// </summary>
        /// <param name="context"> Contains options, scope, and other environment variables that are used during evaluation. </param>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            // An anonymous method produces a delegate rather than a value, so asking for its value
            // always fails.
            throw new NotSupportedException();
        }
    }
}
