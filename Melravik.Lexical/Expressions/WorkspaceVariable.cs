using System;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents a variable bound to a compiled expression scope (i.e. an <see cref="IScope"/> object within a dynamically generated assembly). The value of the variable in the local stack frame is always null.
    /// </summary>
    public class WorkspaceVariable : TypedVariable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceVariable"/> class.
        /// </summary>
        /// <param name="name">A unique name for the variable.</param>
        /// <param name="type">The static type of the variable.</param>
        public WorkspaceVariable(string name, Type type) : base(name, type)
        {
        }

        /// <summary>
        /// Emits bytecode that loads the variable value onto the evaluation stack.
        /// </summary>
        /// <param name="context">An expression compilation context used to exchange information during compilation.</param>
        /// <returns>
        /// The .NET type of the variable value.
        /// </returns>
        public override Type EmitLoadValue(ExpressionCompileContext context)
        {
            // Argument 0 of the generated method must be the IScope. It is loaded twice: one copy
            // is the target of ResolveVariable, and the other stays below for the GetValue call.
            context.ILGenerator.Emit(OpCodes.Ldarg_0);
            context.ILGenerator.Emit(OpCodes.Ldarg_0);
            context.ILGenerator.Emit(OpCodes.Ldstr, Name);
            // ResolveVariable receives the variable name pushed just before it. GetValue is then
            // called on the scope with the resolved variable, and the boxed result is unboxed or
            // cast to the static type.
            context.ILGenerator.Emit(OpCodes.Callvirt, typeof(IScope).GetMethod("ResolveVariable"));
            context.ILGenerator.Emit(OpCodes.Callvirt, typeof(IScope).GetMethod("GetValue"));
            context.ILGenerator.Emit(OpCodes.Unbox_Any, StaticVariableType);

            return StaticVariableType;
        }

        /// <summary>
        /// Workspace values exist only through the scope, so there is no storage location to
        /// reference or write.
        /// </summary>
        public override void EmitLoadAddress(ExpressionCompileContext context)
        {
            throw new NotSupportedException("Loading the address of a workspace variable is not supported.");
        }

        public override void EmitStore(ExpressionCompileContext context)
        {
            throw new NotSupportedException("Storing a value into a workspace variable is not supported.");
        }
    }
}
