/*
 * Pairs a variable scope with a function scope for expression evaluation, supplying new scopes
 * when none are given, and can derive child workspaces whose scopes are built from this one's.
 */
namespace Melravik.Lexical.Expressions {
    public class Workspace {
        public Workspace() : this(variableScope: null, functionScope: null) {
        }

        public Workspace(SymbolScope<Variable> variableScope, SymbolScope<ExpressionFunction> functionScope) {
            // Either scope may be null here; each null is replaced by a newly constructed scope,
            // so both properties are never null after construction.
            if (functionScope == null) {
                functionScope = new SymbolScope<ExpressionFunction>();
            }
            if (variableScope == null) {
                variableScope = new SymbolScope<Variable>();
            }

            this.FunctionScope = functionScope;
            this.VariableScope = variableScope;
        }

        public SymbolScope<ExpressionFunction> FunctionScope { get; private set; }

        public SymbolScope<Variable> VariableScope { get; private set; }

        public ExpressionEvaluationContext CreateEvaluationContext() {
            return new ExpressionEvaluationContext(this);
        }

        /// <summary>
        /// Each call makes two new scopes, each constructed from this workspace's matching scope,
        /// and wraps them in a new workspace.
        /// </summary>
        public Workspace CreateSubcontext() {
            var variableScope = new SymbolScope<Variable>(this.VariableScope);
            var functionScope = new SymbolScope<ExpressionFunction>(this.FunctionScope);
            var subworkspace = new Workspace(variableScope, functionScope);
            return subworkspace;
        }
    }
}
