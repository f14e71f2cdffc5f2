using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Serves as a container for contextual information during expression execution.
    /// </summary>
    public class ExpressionExecutorContext<TResult>
    {
        /// <summary>
        /// Gets or sets the object that is responsible for executing the expression.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExpressionExecutor<TResult> _executor;

        /// <summary>
        /// Gets or sets the scope in which the expression will be evaluated.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IScope _scope;

        /// <summary>
        /// Gets or sets the collection of dependencies between different bindings
        /// that were noted throughout the execution of the expression.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICollection<object> _dependencies;

        /// <summary>
        /// Initializes a new <see cref="ExpressionExecutorContext{TResult}" /> instance.
        /// </summary>
        public ExpressionExecutorContext(ExpressionExecutor<TResult> executor, IScope scope)
        {
            if (executor == null)
            {
                throw new ArgumentNullException("executor");
            }

            Executor = executor;
            Scope = scope;
            // Each context starts with an empty dependency list, so dependencies are not shared
            // between separate executions.
            Dependencies = new List<object>();
        }

        /// <summary>
        /// Gets or sets the object that is responsible for executing the expression.
        /// </summary>
        public ExpressionExecutor<TResult> Executor
        {
            get => _executor;
            private set => _executor = value;
        }

        /// <summary>
        /// Gets or sets the scope in which the expression will be evaluated.
        /// </summary>
        public IScope Scope
        {
            get => _scope;
            private set => _scope = value;
        }

        /// <summary>
        /// Executes an expression from the context of another expression against the same subject.
        /// </summary>
        /// <param name="expression">The subordinate expression that must be executed.</param>
        /// <returns>
        /// The result of the subordinate expression.
        /// </returns>
        public virtual TResult ExecuteSubexpression(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // The context passes itself along so the executor can reuse its scope and dependency
            // list for the nested expression.
            var result = Executor.ExecuteSubexpression(expression, this);
            return result;
        }

        /// <summary>
        /// Gets or sets the collection of dependencies between different bindings
        /// that were noted throughout the execution of the expression.
        /// </summary>
        public ICollection<object> Dependencies
        {
            get => _dependencies;
            private set => _dependencies = value;
        }

        /// <summary>
        /// Records a change dependency on another object to facilitate change notifications.
        /// </summary>
        /// <param name="dependency">The object that will send the "changed" notification.</param>
        public void RecordDependency(object dependency)
        {
            if (dependency == null)
            {
                throw new ArgumentNullException("dependency");
            }

            // Duplicates are skipped so each source is recorded once; the Contains check is a
            // linear scan.
            if (!Dependencies.Contains(dependency)) Dependencies.Add(dependency);
        }

        /// <summary>
        /// Finds a method that overloads an operator for one value.
        /// </summary>
        /// <param name="operandType">The type of the operand.</param>
        /// <param name="conversion">Provided when a conversion is used.</param>
        /// <returns>
        /// The found method, or null if none could be found.
        /// </returns>
        public MethodInfo FindOperatorMethod(Type operandType, string methodName, out Conversion conversion)
        {
            // The out value must be set on every path; null means the method applies to the
            // operand type with no conversion.
            conversion = null;

            var method = FindOperatorMethod(operandType, methodName);

            if (method != null)
            {
                return method;
            }

            // An exact match on the operand's own type is tried first; conversions are tried only
            // when it fails, in the order FindConversions returns them, and the first conversion
            // that yields a method wins.
            var conversions = operandType.FindConversions(true);

            foreach (var convert in conversions)
            {
                method = FindOperatorMethod(convert.TargetType, methodName);

                if (method != null)
                {
                    conversion = convert;

                    return method;
                }
            }

            return null;
        }

        protected MethodInfo FindOperatorMethod(Type operandType, string methodName)
        {
            // The operand's own type is searched before the extra operator implementation types,
            // so an operator it declares takes precedence.
            var types = new List<Type>();

            types.Add(operandType);
            types.AddRange(Executor.OperatorImplementations);

            MethodInfo method = null;

            foreach (var type in types)
            {
                // The parameter list is always the original operandType, even when the type being
                // searched is a conversion target, so a method is found only if it accepts that
                // exact type.
                method =
                    type.GetMethod(methodName,
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null,
                        new[] { operandType }, null);

                if (method != null)
                {
                    break;
                }
            }

            return method;
        }

        /// <summary>
        /// Tries an exact match, then converts only the left operand, then only the right; both
        /// operands are never converted at once.
        /// </summary>
        public MethodInfo FindOperatorMethod(Type leftType, Type rightType, string methodName, out Conversion leftConversion,
            out Conversion rightConversion)
        {
            leftConversion = null;
            rightConversion = null;

            var method = FindOperatorMethod(leftType, rightType, methodName);

            //Exact method match
            if (method != null)
            {
                return method;
            }

            // Both conversion lists are gathered up front, although the right list is used only if
            // no left conversion succeeds.
            var leftConversions = leftType.FindConversions(true);
            var rightConversions = rightType.FindConversions(true);

            // The left conversions are tried before the right ones, so a left conversion wins when
            // both would work.
            foreach (var conversion in leftConversions)
            {
                method = FindOperatorMethod(conversion.TargetType, rightType, methodName);

                if (method != null)
                {
                    leftConversion = conversion;

                    return method;
                }
            }

            foreach (var conversion in rightConversions)
            {
                method = FindOperatorMethod(leftType, conversion.TargetType, methodName);

                if (method != null)
                {
                    rightConversion = conversion;

                    return method;
                }
            }

            return null;
        }

        protected MethodInfo FindOperatorMethod(Type leftType, Type rightType, string methodName)
        {
            // Both operand types are searched before the extra implementation types; when the two
            // types are the same, that type is simply searched twice.
            var types = new List<Type> {leftType, rightType};
            types.AddRange(Executor.OperatorImplementations);

            MethodInfo method = null;

            foreach (var type in types)
            {
                // The signature must match the exact left and right types in order, so an operator
                // declared with its parameters swapped is not found.
                method =
                    type.GetMethod(methodName,
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null,
                        new[] { leftType, rightType }, null);

                if (method != null)
                {
                    break;
                }
            }

            return method;
        }
    }
}
