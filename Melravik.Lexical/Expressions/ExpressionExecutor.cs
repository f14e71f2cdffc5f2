using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Executes expressions by dispatching on their runtime type to handler methods marked with
    /// ExpressionActionAttribute whose ActionName matches this executor's ActionName, with the
    /// return type assignable to TResult.
    /// </summary>
    public abstract class ExpressionExecutor<TResult, TContext> : ExpressionExecutor<TResult> where TContext : ExpressionExecutorContext<TResult>
    {
        /// <summary>
        /// Caches only found handlers per expression type. A type with no handler is searched again
        /// on every call, because null is never stored.
        /// </summary>
        private Dictionary<Type, Handler> _handlerTable;

        /// <summary>
        /// When implemented in a derived type, creates a new context object for the provided expression.
        /// </summary>
        /// <param name="expression">The expression being executed.</param>
        /// <returns>
        /// A new <see cref="ExpressionExecutorContext{TResult}"/> object that wraps the expression.
        /// </returns>
        protected abstract TContext CreateContextFor(Expression expression);

        protected ExpressionExecutor(string actionName, IScope scope, Type[] operatorImplementations) : base(actionName, scope, operatorImplementations)
        {
            _handlerTable = new Dictionary<Type, Handler>();
        }

        /// <summary>
        /// Gets a delegate reference to the appropriate handler implementation for the specified expression type.
        /// </summary>
        /// <param name="expressionType">The expression type.</param>
        /// <returns>
        /// A <see cref="Handler"/> delegate reference, or null if no appropriate handler is found.
        /// </returns>
        protected virtual Handler GetHandlerFor(Type expressionType)
        {
            if (expressionType == null) throw new ArgumentNullException("expressionType");

            Handler handler;

            // The cache is not synchronized, so concurrent executions on one instance must be
            // serialized by the caller.
            if (_handlerTable.TryGetValue(expressionType, out handler)) return handler;

            // Instance methods on the expression type itself take priority over static handlers in
            // the operator implementation types. The static types are tried in array order, and
            // the first match wins.
            handler = FindInstanceHandler(expressionType);

            if (handler == null) foreach (var implementation in OperatorImplementations)
            {
                handler = FindStaticHandler(expressionType, implementation);

                if (handler != null) break;
            }

            if (handler != null) _handlerTable[expressionType] = handler;

            return handler;
        }

        private Handler FindInstanceHandler(Type expressionType)
        {
            var resultType = typeof(TResult);
            var contextType = typeof(TContext);
            Handler handler = null;

            // Non-public methods are included, so a private or protected method carrying the
            // attribute is picked up. GetMethods order is not guaranteed, so two matching methods
            // on one type have no defined winner.
            var methods = expressionType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            foreach (var method in methods)
            {
                var metadata = AttributeExtensions.GetCustomAttribute<ExpressionActionAttribute>(method);

                if (metadata != null && metadata.ActionName == ActionName && resultType.IsAssignableFrom(method.ReturnType))
                {
                    var parameters = method.GetParameters();

                    // A parameterless instance method is bound as Func<TExpression, TResult>, with
                    // the expression acting as the instance argument of the open delegate.
                    if (parameters.Length == 0)
                    {
                        // The generic factory is closed over the concrete expression type at
                        // runtime, so the typed delegate matches the method's declaring type
                        // exactly.
                        handler = new Func<MethodInfo, Handler>(CreateHandlerWithoutContext<Expression>).Method
                            .GetGenericMethodDefinition()
                            .MakeGenericMethod(expressionType)
                            .CreateDelegate<Func<MethodInfo, Handler>>()(method);

                        break;
                    }

                    // A single parameter must accept the executor's context type. Any other
                    // single-parameter signature is skipped rather than rejected.
                    if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(contextType))
                    {
                        handler = new Func<MethodInfo, Handler>(CreateHandlerWithContext<Expression>).Method
                            .GetGenericMethodDefinition()
                            .MakeGenericMethod(expressionType)
                            .CreateDelegate<Func<MethodInfo, Handler>>()(method);

                        break;
                    }
                }
            }

            return handler;
        }

        private Handler FindStaticHandler(Type expressionType, Type implementation)
        {
            var resultType = typeof(TResult);
            var contextType = typeof(TContext);
            Handler handler = null;

            var methods = implementation.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            foreach (var method in methods)
            {
                var metadata = AttributeExtensions.GetCustomAttribute<ExpressionActionAttribute>(method);

                if (metadata != null && metadata.ActionName == ActionName && resultType.IsAssignableFrom(method.ReturnType))
                {
                    var parameters = method.GetParameters();

                    // Static handlers take the expression as their first parameter. A parameter
                    // typed as a base class also matches, so a broad handler can serve many
                    // expression types.
                    if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(expressionType))
                    {
                        handler = new Func<MethodInfo, Handler>(CreateHandlerWithoutContext<Expression>).Method
                            .GetGenericMethodDefinition()
                            .MakeGenericMethod(expressionType)
                            .CreateDelegate<Func<MethodInfo, Handler>>()(method);

                        break;
                    }

                    // The two-parameter form receives the expression first and the context second.
                    // The order is fixed and is not searched.
                    if (parameters.Length == 2 && parameters[0].ParameterType.IsAssignableFrom(expressionType) && parameters[1].ParameterType.IsAssignableFrom(contextType))
                    {
                        handler = new Func<MethodInfo, Handler>(CreateHandlerWithContext<Expression>).Method
                            .GetGenericMethodDefinition()
                            .MakeGenericMethod(expressionType)
                            .CreateDelegate<Func<MethodInfo, Handler>>()(method);

                        break;
                    }
                }
            }

            return handler;
        }

        private static Handler CreateHandlerWithoutContext<TExpression>(MethodInfo actionMethod) where TExpression : Expression
        {
            // Binding fails with an exception if the method's return type is not exactly TResult.
            // Assignability, which the search checked, is not enough for delegate creation here.
            var typedDelegate = actionMethod.CreateDelegate<Func<TExpression, TResult>>();

            // The cast is safe only because the handler is cached under the exact runtime type it
            // was built for.
            var handler = new Handler((expr, context) => typedDelegate((TExpression)expr));

            return handler;
        }

        private static Handler CreateHandlerWithContext<TExpression>(MethodInfo actionMethod) where TExpression : Expression
        {
            var typedDelegate = actionMethod.CreateDelegate<Func<TExpression, TContext, TResult>>();

            var handler = new Handler((expr, context) => typedDelegate((TExpression)expr, context));

            return handler;
        }

        /// <summary>
        /// Executes an action based on the specified expression. This method also returns additional dependency information associated with the executed expression.
        /// </summary>
        /// <param name="expression">The expression to execute.</param>
        /// <param name="dependencies">A collection of dependencies or null if none. Objects may also implement additional dependency interfaces, like <see cref="INotifyValueChanged{T}"/>.</param>
        /// <returns>
        /// The resulting action value, conditional on the execution context.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="expression"/> is null.</exception>
        /// <exception cref="InvalidOperationException">An invalid expression state was encountered during evaluation.</exception>
        /// <exception cref="ObjectDisposedException">A referenced scope was disposed.</exception>
        /// <exception cref="UnresolvedReferenceException">One or more references could not be resolved within the scopes.</exception>
        /// <exception cref="UnsupportedExpressionException">The expression is not supported.</exception>
        /// <exception cref="UnsupportedOperationException">The specified operator has no appropriate overloads that apply to the operands within the given scope context.</exception>
        public override TResult Execute(Expression expression, out ICollection<object> dependencies)
        {
            if (expression == null) throw new ArgumentNullException("expression");

            var context = CreateContextFor(expression);

            // A derived class returning null from CreateContextFor is treated as an invalid state
            // instead of a null dereference.
            if (context == null) throw new InvalidOperationException();

            var result = context.ExecuteSubexpression(expression);

            // Dependencies are read after execution, so they include everything recorded while the
            // whole tree was evaluated.
            dependencies = context.Dependencies;

            return result;
        }

        internal override TResult ExecuteSubexpression(Expression expression, ExpressionExecutorContext<TResult> context)
        {
            // The lookup key is the exact runtime type, so each subclass gets its own cache entry
            // and its own handler search.
            var handler = GetHandlerFor(expression.GetType());

            // Unsupported types go to the overridable hook, which by default throws.
            var result = handler == null ? OnUnsupportedExpression(expression) : handler(expression, (TContext)context);

            return result;
        }

        /// <summary>
        /// Called when an unsupported expression type is encountered during execution. This method will always throw an exception.
        /// </summary>
        /// <param name="expression">The unsupported expression.</param>
        /// <exception cref="ArgumentNullException"><paramref name="expression"/> is null.</exception>
        /// <exception cref="UnsupportedExpressionException">Always thrown.</exception>
        protected virtual TResult OnUnsupportedExpression(Expression expression)
        {
            throw new UnsupportedExpressionException(expression);
        }

        protected delegate TResult Handler(Expression expression, TContext context);
    }
}
