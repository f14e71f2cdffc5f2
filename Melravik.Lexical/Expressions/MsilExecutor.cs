using System;
using System.Diagnostics;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Performs an operation that is a single CIL instruction on its operands, either at once
    /// (through a dynamic method) or by emitting the instruction after its compiled operands.
    /// </summary>
    public class MsilExecutor
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DynamicMethod _method;

        /// <summary>
        /// Creates the MSIL executor.
        /// </summary>
        /// <param name="resultType">Type of the result.</param>
        /// <param name="operandTypes">Types of the operands, in order.</param>
        /// <param name="opCode">The op code that performs the operation.</param>
        public MsilExecutor(Type resultType, Type[] operandTypes, OpCode opCode)
        {
            ArgumentValidation.CheckNullArgument("resultType", resultType);
            ArgumentValidation.CheckNullArgument("operandTypes", operandTypes);

            ResultType = resultType;
            OperandTypes = operandTypes;
            OpCode = opCode;
        }

        /// <summary>
        /// Gets the type of the result.
        /// </summary>
        public Type ResultType { get; private set; }

        /// <summary>
        /// Gets the types of the operands.
        /// </summary>
        public Type[] OperandTypes { get; private set; }

        /// <summary>
        /// Gets the op code that performs the operation.
        /// </summary>
        public OpCode OpCode { get; private set; }

        /// <summary>
        /// Executes the operation. The dynamic method is built on the first call and reused.
        /// </summary>
        /// <param name="operands">The operands, one per operand type.</param>
        /// <returns>The result of the operation.</returns>
        public object Execute(object[] operands)
        {
            if (_method == null)
            {
                var method = new DynamicMethod(OpCode.Name, ResultType, OperandTypes, typeof(MsilExecutor).Module);
                ILGenerator il = method.GetILGenerator();

                for (short i = 0; i < OperandTypes.Length; ++i)
                {
                    il.Emit(OpCodes.Ldarg, i);
                }

                il.Emit(OpCode);
                il.Emit(OpCodes.Ret);
                _method = method;
            }

            return _method.Invoke(null, operands);
        }

        /// <summary>
        /// Compiles the operands in order and emits the op code after them.
        /// </summary>
        /// <param name="context">The context to push MSIL to.</param>
        /// <param name="operands">The operand expressions.</param>
        /// <returns>The result type.</returns>
        public Type Compile(ExpressionCompileContext context, Expression[] operands)
        {
            foreach (Expression operand in operands)
            {
                context.ExecuteSubexpression(operand);
            }

            context.ILGenerator.Emit(OpCode);

            return ResultType;
        }
    }
}
