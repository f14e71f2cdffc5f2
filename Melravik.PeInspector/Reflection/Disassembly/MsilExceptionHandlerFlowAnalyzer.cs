using System.Reflection.Emit;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using System.Collections.Generic;
using System;
namespace Melravik.PeInspector.Reflection.Disassembly
{
	internal class MsilExceptionHandlerFlowAnalyzer : MsilFlowAnalyzer
	{
		public MsilExceptionHandlerFlowAnalyzer(MsilFlowAnalyzer parentAnalyzer, int blockStartOffset, 
			int blockEndOffset, Type exceptionType) 
			: base(parentAnalyzer, blockStartOffset, blockEndOffset, blockStartOffset, blockEndOffset)
		{
			ExceptionType = exceptionType;
			CatchStatements = new List<Statement>();
			ActiveStatementBlock = CatchStatements;
		}

		public Type ExceptionType { get; private set; }
		public List<Statement> CatchStatements { get; private set; }
		public LocalVariable ExceptionVariable { get; private set; }

		protected override void AnalyzeRecord()
		{
			var context = Context;
			var currentRecord = context.CurrentRecord;
			// Matches stloc, stloc.s and the short forms stloc.0 to stloc.3, but only while the
			// exception is the sole expression on the stack.
			if ((currentRecord.OpCode == OpCodes.Stloc || currentRecord.OpCode == OpCodes.Stloc_S ||
				(currentRecord.OpCode.Value >= OpCodes.Stloc_0.Value && currentRecord.OpCode.Value <= OpCodes.Stloc_3.Value)) &&
				context.ExpressionCount == 1 && context.PeekExpression() is ExceptionExpression)
			{
				// Short forms carry no operand, so the index comes from the opcode; stloc.2 gives
				// Stloc_2.Value - Stloc_0.Value = 2.
				ExceptionVariable = context.LocalVariables[currentRecord.Operand != null ? (int)currentRecord.Operand : currentRecord.OpCode.Value - OpCodes.Stloc_0.Value];
				ExceptionVariable.Name = "ex";
				context.PopExpression();
				context.Advance();
			}
			else
				base.AnalyzeRecord();
		}

		protected override void OnEnterBlock()
		{
			base.OnEnterBlock();
			if (ExceptionType != null)
			{
				Context.PushStackEntry(new ExceptionExpression(), ExceptionType);
			}
		}
	}
}
