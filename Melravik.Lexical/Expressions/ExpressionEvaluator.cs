using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Evaluates an expression and returns a value.
	/// </summary>
	public class ExpressionEvaluator : ExpressionExecutor<ExpressionResult, ExpressionEvaluateContext>
	{
        /// <summary>
        /// Gets or sets the options that affect safety during evaluation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EvaluationOptions _options;

        /// <summary>
		/// Initializes a new <see cref="ExpressionEvaluator" /> instance.
		/// </summary>
		/// <param name="scope">The scope in which variable references should be resolved.</param>
		/// <param name="options">Options that affect safety during evaluation.</param>
		/// <param name="operatorImplementations">Additional types that implement operators.</param>
        public ExpressionEvaluator(IScope scope, EvaluationOptions options, Type[] operatorImplementations)
			: base("Evaluate", scope, operatorImplementations)
		{
			// Options are copied into every context this evaluator creates.
			Options = options;
		}


        /// <summary>
		/// Gets or sets the options that affect safety during evaluation.
		/// </summary>
		public EvaluationOptions Options
        {
            get => _options;
            private set => _options = value;
        }

        protected override ExpressionEvaluateContext CreateContextFor(Expression expression)
        {
            // The context receives no instance, so top-level evaluation starts without a subject
            // value.
            var context = new ExpressionEvaluateContext(this, Scope, Options);
            return context;
        }
    }
}
