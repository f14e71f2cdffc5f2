using System;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Defines a YAMSIL executor for a unary expression (expression with one operand).
    /// </summary>
    public class UnaryExpressionMsilExecutor : MsilExecutor
    {   
        /// <summary>
        /// Creates the MSIL executor.
        /// </summary>
        /// <param name="operandType">Type of the operand.</param>
        /// <param name="resultType">Type of the result.</param>
        /// <param name="opCode">The op code that describes this expression.</param>
        public UnaryExpressionMsilExecutor(Type operandType, Type resultType, OpCode opCode)
            : base(resultType, new Type[] { operandType }, opCode)
        {
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <returns>The result of the operation.</returns>
        public object Execute(object operand)
        {
            // The base executor takes an argument array whose length matches the one-element
            // parameter type list given in the constructor, so the single operand is wrapped.
            return base.Execute(new object[] { operand });
        }

        /// <summary>
        /// Pushes the MSIL for this expression to compilation context's stack.
        /// </summary>
        /// <param name="context">The context to push MSIL to.</param>
        /// <param name="operand">The unary expression.</param>
        /// <returns>The result type.</returns>
        public Type Compile(ExpressionCompileContext context, Expression operand)
        {
            // Wrapped in a one-element array to match the single operand type declared to the base
            // class.
            return base.Compile(context, new Expression[] { operand });
        }
    }
}
