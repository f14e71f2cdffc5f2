/*
 * Emits IL for a bound method call, picking the call opcode from the method, and returns the type
 * of the value left on the stack so that code emitted later can use it.
 */
using System;
using System.Reflection.Emit;
using Melravik.Lexical.Grammar;

namespace Melravik.Lexical.Actions
{
    public class MethodCallAction : InvocationAction
    {
        public MethodCallAction(MethodCallBinding methodBinding) : base(methodBinding)
        {
        }

        protected override void EmitPreamble(ILGenerator il)
        {
            base.EmitPreamble(il);
        }

        protected override Type EmitInvocation(ILGenerator il)
        {
            var method = (System.Reflection.MethodInfo)MethodBinding.Method;
            var call = method.IsVirtual ? OpCodes.Callvirt : OpCodes.Call;

            il.Emit(call, method);

            var type = method.ReturnType;

            // A void call leaves nothing on the stack, so the array element at the first parameter
            // binding's index is pushed as the result instead.
            if (type == typeof(void))
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldc_I4, MethodBinding.ParameterBindings[0].ElementIndex);
                il.Emit(OpCodes.Ldelem_Ref);

                type = method.ReflectedType;
            }

            return type;
        }
    }
}
