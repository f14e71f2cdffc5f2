using System;
using System.Diagnostics;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Represents a value that is stored in a method parameter.
	/// </summary>
	public class ParameterVariable : TypedVariable
	{
        /// <summary>
        /// Gets or sets the method parameter index of the value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _parameterIndex;

        /// <summary>
        /// Gets or sets the method parameter index of the value.
        /// </summary>
        public int ParameterIndex
        {
            get => _parameterIndex;
            private set => _parameterIndex = value;
        }

        /// <summary>
		/// Initializes a new <see cref="ParameterVariable" /> instance that represents a method parameter.
		/// </summary>
		/// <param name="name">The name of the variable.</param>
		/// <param name="parameterType">The type of the parameter.</param>
		/// <param name="parameterIndex">The method parameter index for the value.</param>
		public ParameterVariable(string name, Type parameterType, int parameterIndex)
			: base(name, parameterType)
		{
            // The base constructor has already run by this point, so this check only guards what
            // this class stores.
            if (parameterType == null) {
				throw new ArgumentNullException("parameterType");
			}

			ParameterIndex = parameterIndex;
		}

        /// <summary>
		/// Emits CIL to push the variable onto the evaluation stack.
		/// </summary>
		public override Type EmitLoadValue(ExpressionCompileContext context)
        {
            // Ldarg takes an unsigned 16-bit index, so the index must lie in 0..65535; on an
            // instance method index 0 is the this reference and declared parameters start at 1.
            context.ILGenerator.Emit(OpCodes.Ldarg, (short)ParameterIndex);

			// Returns the declared static type, not the runtime type of whatever value is passed
			// in.
			return StaticVariableType;
        }

        /// <summary>
		/// Emits CIL to push the address of the variable onto the evaluation stack.
		/// </summary>
		public override void EmitLoadAddress(ExpressionCompileContext context)
		{
			// Loads a managed pointer to the argument slot, used when a value-type parameter must
			// be mutated or called in place.
			context.ILGenerator.Emit(OpCodes.Ldarga, (short)ParameterIndex);
		}

		/// <summary>
		/// Emits CIL to pop the value off of the evaluation stack and store it in the variable.
		/// </summary>
		public override void EmitStore(ExpressionCompileContext context)
		{
			// Expects the value to store already on top of the stack, matching StaticVariableType.
			context.ILGenerator.Emit(OpCodes.Starg, (short)ParameterIndex);
		}

	}
}
