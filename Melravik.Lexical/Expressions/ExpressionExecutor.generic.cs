using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The base of the expression executors, independent of the context type: what an execution
    /// context needs from the executor that runs it.
    /// </summary>
    public abstract class ExpressionExecutor<TResult>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _actionName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IScope _scope;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type[] _operatorImplementations;

        /// <summary>
        /// Initializes a new instance of the ExpressionExecutor type.
        /// </summary>
        /// <param name="actionName">The expression action the executor runs, such as "Evaluate".</param>
        /// <param name="scope">The scope in which references are resolved.</param>
        /// <param name="operatorImplementations">Types with static operator methods, searched after the operand types; null for none.</param>
        protected ExpressionExecutor(string actionName, IScope scope, Type[] operatorImplementations)
        {
            ArgumentValidation.CheckNullArgument("actionName", actionName);

            ActionName = actionName;
            Scope = scope;
            OperatorImplementations = operatorImplementations ?? Type.EmptyTypes;
        }

        /// <summary>
        /// Gets the name of the expression action the executor runs.
        /// </summary>
        public string ActionName
        {
            get => _actionName;
            private set => _actionName = value;
        }

        /// <summary>
        /// Gets the scope in which references are resolved.
        /// </summary>
        public IScope Scope
        {
            get => _scope;
            private set => _scope = value;
        }

        /// <summary>
        /// Gets the types whose static operator methods implement operators the operand types
        /// lack, such as <see cref="BinaryOperations"/> for the primitive types.
        /// </summary>
        public Type[] OperatorImplementations
        {
            get => _operatorImplementations;
            private set => _operatorImplementations = value;
        }

        /// <summary>
        /// Executes the expression.
        /// </summary>
        /// <param name="expression">The expression to execute.</param>
        /// <param name="dependencies">The dependencies recorded during the execution.</param>
        /// <returns>The result of the action.</returns>
        public abstract TResult Execute(Expression expression, out ICollection<object> dependencies);

        /// <summary>
        /// Executes a subexpression within the context of its parent expression.
        /// </summary>
        internal abstract TResult ExecuteSubexpression(Expression expression, ExpressionExecutorContext<TResult> context);
    }
}
