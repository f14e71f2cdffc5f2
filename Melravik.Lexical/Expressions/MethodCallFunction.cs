using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// A function that calls a method. The receiver of an instance method is the instance
    /// expression when there is one; otherwise it is the first argument of the call, and the
    /// remaining arguments are the method's parameters.
    /// </summary>
    public abstract class MethodCallFunction : ExpressionFunction
    {
        /// <summary>
        /// Initializes a new instance of the MethodCallFunction type.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="instance">The receiver expression, or null.</param>
        /// <param name="behavior">How the method is called.</param>
        protected MethodCallFunction(string name, Expression instance, MethodCallFunctionBehavior behavior)
            : base(name)
        {
            Instance = instance;
            Behavior = behavior;
        }

        /// <summary>
        /// Gets the receiver expression, or null when the method is static or its receiver is the
        /// first argument of the call.
        /// </summary>
        public Expression Instance { get; private set; }

        /// <summary>
        /// Gets how the method is called.
        /// </summary>
        public MethodCallFunctionBehavior Behavior { get; private set; }

        /// <summary>
        /// Determines the method to call for the given operand types.
        /// </summary>
        /// <param name="instanceType">The type of the instance expression, or null if there is none.</param>
        /// <param name="argumentTypes">The types of the call's arguments.</param>
        protected abstract MethodInfo DetermineMethod(Type instanceType, Type[] argumentTypes);

        public override ExpressionResult Invoke(ExpressionEvaluateContext context, IList<Expression> arguments)
        {
            ExpressionResult instance = Instance == null ? null : context.ExecuteSubexpression(Instance);
            ExpressionResult[] values = arguments.Select(context.ExecuteSubexpression).ToArray();
            MethodInfo method = DetermineMethod(instance == null ? null : instance.ResultType, values.Select(value => value.ResultType).ToArray());

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(method.ReturnType);

            int firstParameter = instance == null && !method.IsStatic ? 1 : 0;
            object receiver = instance != null ? instance.Value : firstParameter == 1 ? values[0].Value : null;
            object result = method.Invoke(receiver, values.Skip(firstParameter).Select(value => value.Value).ToArray());

            return new ExpressionResult(method.ReturnType, result);
        }

        public override Type Compile(ExpressionCompileContext context, IList<Expression> arguments)
        {
            // The receiver, when there is one, is pushed first either way, so the arguments follow
            // it in order.
            Type instanceType = Instance == null ? null : context.ExecuteSubexpression(Instance);
            Type[] argumentTypes = arguments.Select(context.ExecuteSubexpression).ToArray();
            MethodInfo method = DetermineMethod(instanceType, argumentTypes);
            bool isVirtualCall = !method.IsStatic && Behavior != MethodCallFunctionBehavior.NonVirtual;

            context.ILGenerator.Emit(isVirtualCall ? OpCodes.Callvirt : OpCodes.Call, method);

            return method.ReturnType;
        }
    }
}
