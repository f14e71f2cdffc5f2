/*
 * Builds the statement list for one catch handler on top of the generic MSIL flow analysis. On
 * entering the block, when a catch type is known, an ExceptionExpression standing for the caught
 * exception is pushed onto the evaluation stack. The first store of that lone value into a local
 * binds the local as ExceptionVariable, named "ex", and no assignment is written. Every other
 * record goes to the base analyzer.
 */
using System;
using System.Collections.Generic;
using Melravik.Mirror.Runtime;
using System.Reflection.Emit;
using Melravik.Lexical.Expressions;
using Melravik.Lexical.Coding;

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    //--------------------------------------------------------------------------------
    // MsilExceptionHandlerAnalyzer
    //--------------------------------------------------------------------------------

    /// <summary>
    /// Analyzes MSIL catch blocks.
    /// </summary>
    
    internal class MsilExceptionHandlerFlowAnalyzer : MsilFlowAnalyzer
    {
        public Type ExceptionType { get; private set; }
        public List<Statement> CatchStatements { get; private set; }
        public LocalVariable ExceptionVariable { get; private set; }

        public MsilExceptionHandlerFlowAnalyzer(
             MsilFlowAnalyzer parentAnalyzer,
             Int32 blockStartOffset, Int32 blockEndOffset,
             Type exceptionType
        )
             : base(parentAnalyzer, blockStartOffset, blockEndOffset, blockStartOffset, blockEndOffset)
        {
            this.ExceptionType = exceptionType;
            this.CatchStatements = new List<Melravik.Lexical.Coding.Statement>();

            // Making CatchStatements the active block sends recorded statements into it.
            this.ActiveStatementBlock = this.CatchStatements;
        }

        //----------------------
        // Disassemble one record
        //----------------------

        protected override void AnalyzeRecord()
        {
            MsilDisassemblyContext context = this.Context;
            MsilRecord currentRecord = context.CurrentRecord;

            // This matches only when the exception is the sole stack entry, so later stores are
            // analyzed normally.
            if (
                   (currentRecord.OpCode == OpCodes.Stloc || currentRecord.OpCode == OpCodes.Stloc_S ||
                    (currentRecord.OpCode.Value >= OpCodes.Stloc_0.Value && currentRecord.OpCode.Value <= OpCodes.Stloc_3.Value))
                   && context.ExpressionCount == 1 && context.PeekExpression() is ExceptionExpression
            )
            {
                // stloc and stloc.s carry the index as operand, while stloc.0 to stloc.3 take it
                // from the opcode, e.g. stloc.2 gives 2.
                this.ExceptionVariable = context.LocalVariables[currentRecord.Operand != null ? (Int32)currentRecord.Operand : currentRecord.OpCode.Value - OpCodes.Stloc_0.Value];
                this.ExceptionVariable.Name = "ex";
                context.PopExpression();

                // The store is consumed here, so the cursor is moved past it.
                context.Advance();
            }
            else
            {
                base.AnalyzeRecord();
            }
        }

        protected override void OnEnterBlock()
        {
            base.OnEnterBlock();

            if (this.ExceptionType != null)
            {
                //
                // Register exception as a valid expression
                //

                this.Context.PushStackEntry(new ExceptionExpression(), this.ExceptionType);
            }
        }
    }
}
