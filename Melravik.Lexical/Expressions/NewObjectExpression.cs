using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents a base for expressions that consists of one or more arguments to a <c>new</c> (constructor) invocation.
    /// </summary>
    public abstract class NewObjectExpression : ParameterizedExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewObjectExpression"/> class.
        /// </summary>
        /// <param name="arguments">One or more arguments to set as <see cref="ParameterizedExpression.Arguments"/>. The value of this property must be a non-null list.</param>
        public NewObjectExpression(IList<Expression> arguments)
            : base(arguments)
        {
        }

        /// <summary>
        /// Compiles and emits the expression bytecode for evaluation by .NET CLR.
        /// </summary>
        /// <param name="context">An expression compilation context used to exchange information during compilation.</param>
        /// <param name="instanceType">Specifies the result type of the instance created by <see cref="NewObjectExpression"/>.</param>
        /// <param name="constructor">Specifies the metadata for the constructor used by the <see cref="NewObjectExpression"/>.</param>
        protected void Compile(ExpressionCompileContext context, Type instanceType, ConstructorInfo constructor)
        {
            // Value types are built in place on a temporary. The address is zeroed with initobj
            // and then pushed again for the constructor call that follows the arguments. Only
            // arguments are emitted here, so the caller must emit the actual constructor call.
            if (instanceType.IsValueType)
            {
                var tempInstance = context.GetTempVariable(instanceType);

                tempInstance.EmitLoadAddress(context);
                context.ILGenerator.Emit(System.Reflection.Emit.OpCodes.Initobj, instanceType);
                tempInstance.EmitLoadAddress(context);

                CompileArguments(context);
            }
            else
            {
                // Reference types need their arguments on the stack before newobj, which consumes
                // them and pushes the new instance.
                CompileArguments(context);
                context.ILGenerator.Emit(System.Reflection.Emit.OpCodes.Newobj, constructor);
            }
        }
    }
}
