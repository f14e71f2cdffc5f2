/*
 * Declares one local variable with an optional initializer expression. Both can be set through the
 * constructors or the public setters, so the variable may still be unset when validation runs.
 */
using System.Diagnostics;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    public class VariableDeclarationStatement : Statement
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LocalVariable variable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Expression initializer;

        public LocalVariable Variable { get => variable; set => variable = value; }

        public Expression Initializer { get => initializer; set => initializer = value; }

        public VariableDeclarationStatement()
        {
        }

        public VariableDeclarationStatement(LocalVariable variable)
        {
            this.Variable = variable;
        }

        protected override void ValidateCore(CodingContext context)
        {
            // Only a missing variable is an error. A null initializer is accepted, and a set
            // initializer is not validated here.
            if (Variable == null)
            {
                context.RecordError(new ValidationError(this, nameof(Variable), Messages.PropertyNotSetErrorMessage));
            }
        }
    }
}
