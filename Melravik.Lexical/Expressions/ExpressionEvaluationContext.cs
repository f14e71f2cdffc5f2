using System;
using System.Collections.Generic;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents the context of an evaluation operation.
    /// </summary>
    public class ExpressionEvaluationContext :
        ISymbolScope<Variable>,
        ISymbolResolver<Variable>,
        ISymbolScope<ExpressionFunction>,
        ISymbolResolver<ExpressionFunction>
    {
        // Gets the root-most context.
        protected Workspace RootContext { get; private set; }

        // Gets the current frame.
        protected ExpressionEvaluationFrame CurrentFrame { get; private set; }

        // Gets the stack of calling frames.
        protected Stack<ExpressionEvaluationFrame> EvaluationStack { get; private set; }

        // The error list
        public List<ExpressionError> Errors
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructs the context given a root context <see cref="Workspace"/>.
        /// </summary>
        /// <param name="rootContext">The root context for this evaluation.</param>
        public ExpressionEvaluationContext(Workspace rootContext)
        {
            ArgumentValidation.CheckNullArgument("rootContext", rootContext);
            this.RootContext = rootContext;
            this.EvaluationStack = new Stack<ExpressionEvaluationFrame>();
            this.Errors = new List<ExpressionError>();
        }

        // Registers an entry into an expression.
        internal void EnterExpression(Expression expression)
        {
            ArgumentValidation.CheckNullArgument("expression", expression);
            Workspace parentContext;
            if (CurrentFrame != null)
            {
                // The outer frame is pushed before being replaced, and the new subcontext is
                // created from that frame's context, so each nested expression sees its parent's
                // symbols.
                EvaluationStack.Push(CurrentFrame);
                parentContext = CurrentFrame.Context;
            }
            else
            {
                parentContext = RootContext;
            }
            Workspace subcontext =
                parentContext.CreateSubcontext();
            CurrentFrame = new ExpressionEvaluationFrame(subcontext, expression);
        }

        // Registers an exit of an expression.
        internal void LeaveExpression(Expression expression)
        {
            ArgumentValidation.CheckNullArgument("expression", expression);

            // This shouldn't ever happen
            if (CurrentFrame.Expression != expression)
            {
                throw new InvalidOperationException("Incorrect sequence");
            }
            // Frames are strictly nested: the frame being left must be the current one, so enter
            // and leave calls must pair up like a stack. Once the last frame is popped,
            // CurrentFrame goes back to null and lookups fall back to the root workspace.
            CurrentFrame = EvaluationStack.Count > 0 ? EvaluationStack.Pop() : null;
        }

        // Reports an exception
        internal void ReportException(Exception exception)
        {
            ArgumentValidation.CheckNullArgument("exception", exception);
            // The error records the frame that was active when the exception was reported, which
            // may be null outside any expression.
            ExpressionError error = new ExpressionError(exception, CurrentFrame);
            Errors.Add(error);
        }

        public ExpressionFunction ResolveFunction(string name)
        {
            // Unlike ResolveVariable, this has no fallback to the root workspace, so it needs an
            // active frame.
            return CurrentFrame.Context.FunctionScope[name];
        }

        // Checks to see if the specified variable is currently being evaluated
        public bool IsEvaluatingVariable(string name)
        {
            bool found = false;
            // go through the stack - if exist any frame with the same name, return true
            foreach (var f in EvaluationStack)
            {
                var var = f.Expression as UnboundVariableReferenceExpression;
                found = var != null && var.VariableName == name;
                if (found) break;
            }
            return found;
        }

        public Variable ResolveVariable(string name)
        {
            // Outside any expression, variables come from the root workspace itself.
            Workspace evaluationContext =
                CurrentFrame == null ? RootContext : CurrentFrame.Context;
            return evaluationContext.VariableScope[name];
        }

        Variable ISymbolResolver<Variable>.this[string name]
        {
            get
            {
                return ResolveVariable(name);
            }
        }

        ExpressionFunction ISymbolResolver<ExpressionFunction>.this[string name]
        {
            get
            {
                return ResolveFunction(name);
            }
        }

        public void RegisterSymbol(Variable symbol)
        {
            // New symbols go into the current frame's subcontext, so they are dropped when that
            // frame is left. This needs an active frame.
            this.CurrentFrame.Context.VariableScope.RegisterSymbol(symbol);
        }

        public void RegisterSymbol(ExpressionFunction symbol)
        {
            this.CurrentFrame.Context.FunctionScope.RegisterSymbol(symbol);
        }
    }
}
