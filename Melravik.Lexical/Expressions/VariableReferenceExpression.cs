using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The base of the references to a variable. The variable is determined against the scope of
    /// each execution, and its value is read from that scope.
    /// </summary>
    public abstract class VariableReferenceExpression : Expression, ISettableExpression
    {
        /// <summary>
        /// Initializes a new instance of the VariableReferenceExpression type.
        /// </summary>
        protected VariableReferenceExpression()
        { }

        /// <summary>
        /// Gets the name of the referenced variable.
        /// </summary>
        public abstract string VariableName { get; }

        /// <summary>
        /// Determines the referenced variable in the scope.
        /// </summary>
        /// <param name="scope">The scope of the execution; may be null.</param>
        /// <param name="isRecursive">Set to whether the reference is to the variable being evaluated.</param>
        /// <returns>The variable, or null if it cannot be determined.</returns>
        protected abstract Variable DetermineVariable(IScope scope, out bool isRecursive);

        /// <exception cref="UnresolvedVariableException">There is no scope, or the variable is not found in it.</exception>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            bool isRecursive;
            IScope scope = context.Scope;
            Variable variable = DetermineVariable(scope, out isRecursive);

            if (variable == null || scope == null) throw new UnresolvedVariableException(VariableName);

            context.RecordDependency(variable);

            Type type = variable.GetDynamicType(scope);

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(type);

            return new ExpressionResult(type, scope.GetValue(variable));
        }

        /// <exception cref="UnresolvedVariableException">The variable cannot be determined.</exception>
        public override Type Compile(ExpressionCompileContext context)
        {
            bool isRecursive;
            Variable variable = DetermineVariable(context.Scope, out isRecursive);

            if (variable == null) throw new UnresolvedVariableException(VariableName);

            return variable.EmitLoadValue(context);
        }
    }
}
