using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// An object that serves as the context of an expression evaluation.
	/// </summary>
	public class ExpressionEvaluateContext : ExpressionExecutorContext<ExpressionResult>
	{
        /// <summary>
        /// Gets or sets the value against which the expression should be evaluated.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExpressionResult _instance;

        /// <summary>
        /// Gets or sets the options to use during evaluation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EvaluationOptions _options;

        /// <summary>
		/// Initializes a new <see cref="ExpressionEvaluateContext" /> instance.
		/// </summary>
		/// <param name="executor">The object responsible for evaluating the expression.</param>
		/// <param name="scope">The evaluation scope of the expression.</param>
		/// <param name="options">Expression evaluation options.</param>
		/// <param name="instance">The value against which the expression should be evaluated.</param>
		public ExpressionEvaluateContext(ExpressionEvaluator executor, IScope scope, EvaluationOptions options,
			ExpressionResult instance = null) : base(executor, scope)
		{
			// Options and instance are stored as given; a null instance means there is no subject
			// value to evaluate against.
			Options = options;
			Instance = instance;
		}

        /// <summary>
		/// Gets or sets the value against which the expression should be evaluated.
		/// </summary>
		public ExpressionResult Instance
        {
            get => _instance;
            private set => _instance = value;
        }

        /// <summary>
		/// Gets the options to use during evaluation.
		/// </summary>
		public EvaluationOptions Options
        {
            get => _options;
            private set => _options = value;
        }

        /// <summary>
        /// Subexpression evaluation goes through the base executor first and only then applies the
        /// SelfOnFail fallback.
        /// </summary>
        public override ExpressionResult ExecuteSubexpression(Expression expression)
        {
            var result = base.ExecuteSubexpression(expression);

            //Fall back to the expression itself when evaluation produced no result
            if (result == null && Options.HasFlag(EvaluationOptions.SelfOnFail))
            {
                // With SelfOnFail, the unevaluated expression tree stands in as the result, typed
                // as Expression, so callers can keep it as a symbolic value.
                result = new ExpressionResult(typeof (Expression), expression);
            }

            return result;
        }
        /// <summary>
		/// Resolves a variable reference in scope.
		/// </summary>
		/// <param name="name">The name of the variable to resolve within scope.</param>
		/// <returns>A variable reference.</returns>
		public Variable ResolveVariable(string name)
		{
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// Without a scope no variable can resolve, so lookups yield null instead of throwing.
			if (Scope == null) {
				return null;
			}

			var subject = Scope.ResolveVariable(name);
			return subject;
		}

    }
}
