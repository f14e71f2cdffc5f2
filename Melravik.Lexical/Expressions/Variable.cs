using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The base of the variable kinds: a named storage location that can be read in a scope and
    /// loaded, addressed or stored in compiled code. Variables compare by reference, as their
    /// names may change.
    /// </summary>
    public abstract class Variable : Symbol
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type _staticVariableType;

        /// <summary>
        /// Initializes a new instance of the Variable type.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="staticType">The declared type of the variable; derived kinds decide whether it may be null.</param>
        protected Variable(string name, Type staticType)
            : base(name)
        {
            StaticVariableType = staticType;
        }

        /// <summary>
        /// Gets the declared type of the variable.
        /// </summary>
        public Type StaticVariableType
        {
            get => _staticVariableType;
            private set => _staticVariableType = value;
        }

        /// <summary>
        /// Gets the type of the variable's value in the scope.
        /// </summary>
        /// <param name="scope">The scope in which the type is evaluated.</param>
        public abstract Type GetDynamicType(IScope scope);

        /// <summary>
        /// Emits CIL to push the variable onto the evaluation stack.
        /// </summary>
        /// <returns>The type of the pushed value.</returns>
        public abstract Type EmitLoadValue(ExpressionCompileContext context);

        /// <summary>
        /// Emits CIL to push the address of the variable onto the evaluation stack.
        /// </summary>
        public abstract void EmitLoadAddress(ExpressionCompileContext context);

        /// <summary>
        /// Emits CIL to pop the value off of the evaluation stack and store it in the variable.
        /// </summary>
        public abstract void EmitStore(ExpressionCompileContext context);
    }
}
