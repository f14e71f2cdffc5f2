using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection.Emit;

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    /// <summary>Represents a flow analyzer for exception handler blocks.</summary>
    internal class ExceptionHandlerFlowAnalyzer : FlowAnalyzer
    {
        /// <summary>Gets or sets the type of the exception to catch.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Type _exceptionType;
        /// <summary>Gets or sets the statements in the handler.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<Statement> _catchStatements;
        /// <summary>Gets or sets the variable to store the exception to catch.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private LocalVariable _exceptionVariable;

        /// <summary>Gets the type of the exception to catch.</summary>
        public Type ExceptionType { get => _exceptionType; private set => _exceptionType = value; }
        /// <summary>Gets the statements in the handler.</summary>
        public List<Statement> CatchStatements { get => _catchStatements; private set => _catchStatements = value; }
        /// <summary>Gets the variable to store the exception to catch.</summary>
        public LocalVariable ExceptionVariable { get => _exceptionVariable; private set => _exceptionVariable = value; }

        /// <summary>Initializes a new <see cref="ExceptionHandlerFlowAnalyzer"/>.</summary>
        #region Signature
        public ExceptionHandlerFlowAnalyzer(FlowAnalyzer parentAnalyzer, Int32 blockStartOffset, Int32 blockEndOffset, Type exceptionType)
        #endregion
            : base(parentAnalyzer, blockStartOffset, blockEndOffset, blockStartOffset, blockEndOffset)
        {
            // A null exception type means the block is a finally or other non-typed handler, so no
            // exception expression is pushed on entry.
            ExceptionType = exceptionType;
            CatchStatements = new List<Statement>();
            // New statements of the handler body are recorded straight into CatchStatements from
            // here on.
            ActiveStatementBlock = CatchStatements;
        }

        /// <summary>Performs an operation based on the current instruction in the <see cref="MsilDecompilationContext"/>.</summary>
        protected override void AnalyzeInstruction()
        {
            var context = Context;
            var instruction = context.CurrentInstruction;
            // Check if the current instruction is a stloc form and the current evaluation context has a catch expression.
            if (instruction.OpCode.Name.StartsWith("stloc", StringComparison.Ordinal) && context.Stack.ExpressionCount == 1 && context.Stack.PeekExpression() is ExceptionExpression)
            {
                // Resolve the variable from the evaluation context and retain it for later promotion.
                ExceptionVariable = context.LocalVariables[MsilDecompiler.VariableIndex(instruction)];
                // The name is set on the shared local, so every later reference to this slot also
                // shows as "ex".
                ExceptionVariable.Name = "ex";
                // Dismiss the catch expression.
                context.Stack.PopExpression();
                // Suppress the instruction.
                context.Advance();
            }
            // Roslyn uses a caught exception that it does not drop straight off the stack: the
            // code reads the variable the catch declares.
            else if (instruction.OpCode != OpCodes.Pop && context.Stack.ExpressionCount == 1 && context.Stack.PeekExpression() is ExceptionExpression)
            {
                ExceptionVariable = new LocalVariable("ex", new MsilDecompiler.AddedLocalInfo(ExceptionType));
                context.Stack.PushStackEntry(new BoundVariableReferenceExpression(ExceptionVariable), context.Stack.PopStackEntry().ExpressionType);
                base.AnalyzeInstruction();
            }
            else
                base.AnalyzeInstruction();
        }

        /// <summary>Invokes a handler when execution enters a block of instructions.</summary>
        protected override void OnEnterBlock()
        {
            // The base handler runs first so the exception expression is pushed onto the stack
            // state the base has prepared.
            base.OnEnterBlock();
            // Check if catching an exception.
            if (ExceptionType != null)
            {
                // Push an instance of catch expression to the evaluation context.
                Context.Stack.PushStackEntry(new ExceptionExpression(), ExceptionType);
            }
        }
    }
}
