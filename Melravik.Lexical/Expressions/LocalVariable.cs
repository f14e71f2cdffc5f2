using System;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents a local variable of a method body, by its slot.
    /// </summary>
    public class LocalVariable : TypedVariable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LocalVariableInfo _localInfo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LocalVariableUsage _usage;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalVariable"/> class.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <param name="localInfo">The local of a method body, or a LocalBuilder of generated code.</param>
        public LocalVariable(string name, LocalVariableInfo localInfo)
            : base(name, localInfo.LocalType)
        {
            LocalInfo = localInfo;
        }

        /// <summary>
        /// Gets the description of the local's slot and type.
        /// </summary>
        public LocalVariableInfo LocalInfo
        {
            get => _localInfo;
            private set => _localInfo = value;
        }

        /// <summary>
        /// Gets or sets what the local variable is used for.
        /// </summary>
        public LocalVariableUsage Usage
        {
            get => _usage;
            set => _usage = value;
        }

        public override Type EmitLoadValue(ExpressionCompileContext context)
        {
            context.ILGenerator.Emit(OpCodes.Ldloc, (short)LocalInfo.LocalIndex);

            return StaticVariableType;
        }

        public override void EmitLoadAddress(ExpressionCompileContext context)
        {
            context.ILGenerator.Emit(OpCodes.Ldloca, (short)LocalInfo.LocalIndex);
        }

        public override void EmitStore(ExpressionCompileContext context)
        {
            context.ILGenerator.Emit(OpCodes.Stloc, (short)LocalInfo.LocalIndex);
        }
    }
}
