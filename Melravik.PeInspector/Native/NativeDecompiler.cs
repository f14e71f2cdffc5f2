using System;
using System.Collections.Generic;
using Melravik.Mirror.Ia32;
using Melravik.Mirror.CliMetadata;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.PeInspector.Native.Coding;

namespace Melravik.PeInspector.Native
{
	public class NativeDecompiler
	{
		static NativeDecompiler()
		{
			_mnemonicHandlerTable = new Dictionary<Mnemonic, Action<Ia32Instruction, NativeDecompilationContext>>
			{
				{ Mnemonic.mov, HandleMov },
				{ Mnemonic.movzx, HandleMovzx },
				{ Mnemonic.movsx, HandleMovsx },
				{ Mnemonic.xchg, HandleXchg },
				{ Mnemonic.lea, HandleLea },
				{ Mnemonic.cmovo, HandleCmovo },
				{ Mnemonic.cmovno, HandleCmovno },
				{ Mnemonic.cmovb, HandleCmovb },
				{ Mnemonic.cmovae, HandleCmovae },
				{ Mnemonic.cmove, HandleCmove },
				{ Mnemonic.cmovne, HandleCmovne },
				{ Mnemonic.cmovbe, HandleCmovbe },
				{ Mnemonic.cmova, HandleCmova },
				{ Mnemonic.cmovs, HandleCmovs },
				{ Mnemonic.cmovns, HandleCmovns },
				{ Mnemonic.cmovp, HandleCmovp },
				{ Mnemonic.cmovnp, HandleCmovnp },
				{ Mnemonic.cmovl, HandleCmovl },
				{ Mnemonic.cmovge, HandleCmovge },
				{ Mnemonic.cmovle, HandleCmovle },
				{ Mnemonic.cmovg, HandleCmovg },
				{ Mnemonic.add, HandleAdd },
				{ Mnemonic.sub, HandleSub },
				{ Mnemonic.and, HandleAnd },
				{ Mnemonic.xor, HandleXor },
				{ Mnemonic.cmp, HandleCmp },
				{ Mnemonic.test, HandleTest },
				{ Mnemonic.push, HandlePush },
				{ Mnemonic.pop, HandlePop },
				{ Mnemonic.jmp, HandleJump },
				{ Mnemonic.call, HandleCall },
				{ Mnemonic.ret, HandleReturn },
				{ Mnemonic.jo, HandleJmpo },
				{ Mnemonic.jno, HandleJmpno },
				{ Mnemonic.jb, HandleJmpb },
				{ Mnemonic.jae, HandleJmpae },
				{ Mnemonic.je, HandleJmpe },
				{ Mnemonic.jne, HandleJmpne },
				{ Mnemonic.jbe, HandleJmpbe },
				{ Mnemonic.ja, HandleJmpa },
				{ Mnemonic.js, HandleJmps },
				{ Mnemonic.jns, HandleJmpns },
				{ Mnemonic.jp, HandleJmpp },
				{ Mnemonic.jnp, HandleJmpnp },
				{ Mnemonic.jl, HandleJmpl },
				{ Mnemonic.jge, HandleJmpge },
				{ Mnemonic.jle, HandleJmple },
				{ Mnemonic.jg, HandleJmpg },
			};
		}

		// Table for easy lookup of the correct handler for each opcode mnemonic
		private static Dictionary<Mnemonic, Action<Ia32Instruction, NativeDecompilationContext>> _mnemonicHandlerTable;

		public static Type GetTypeForOperandSize(OperandSize size, bool signed)
		{
			switch(size)
			{
			case OperandSize.Byte:
				return signed ? SystemTypes.SByte : SystemTypes.Byte;
			case OperandSize.Word:
				return signed ? SystemTypes.Int16 : SystemTypes.UInt16;
			case OperandSize.Dword:
				return signed ? SystemTypes.Int32 : SystemTypes.UInt32;
			case OperandSize.Qword:
				return signed ? SystemTypes.Int64 : SystemTypes.UInt64;
			default:
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// Reads the flag lineages as they stand at the moment of the call, so the result reflects
		/// whichever earlier handler last set each flag. Unsigned conditions use Carry and Zero,
		/// while signed conditions compare Sign against Overflow.
		/// </summary>
		private static Expression GetStatusConditionExpression(StatusCondition condition, NativeDecompilationContext context)
		{
			switch(condition)
			{
			case StatusCondition.Overflow:
				var overflowFlag = context.GetFlag(Eflags.Overflow);
				return overflowFlag.Value;
			case StatusCondition.NotOverflow:
				return !context.GetFlag(Eflags.Overflow).Value;
			case StatusCondition.Below:
				return context.GetFlag(Eflags.Carry).Value;
			case StatusCondition.AboveOrEqual:
				return !context.GetFlag(Eflags.Carry).Value;
			case StatusCondition.Equal:
				return context.GetFlag(Eflags.Zero).Value;
			case StatusCondition.NotEqual:
				return !context.GetFlag(Eflags.Zero).Value;
			case StatusCondition.BelowOrEqual:
				// Unsigned below-or-equal is Carry or Zero. For example, cmp 3, 5 borrows and sets
				// Carry, and cmp 5, 5 sets Zero, so both cases come out true.
				return Expression.op_LogicalOr(context.GetFlag(Eflags.Carry).Value, context.GetFlag(Eflags.Zero).Value);
			case StatusCondition.Above:
				return Expression.op_LogicalAnd(!context.GetFlag(Eflags.Carry).Value, !context.GetFlag(Eflags.Zero).Value);
			case StatusCondition.Sign:
				return context.GetFlag(Eflags.Sign).Value;
			case StatusCondition.NotSign:
				return !context.GetFlag(Eflags.Sign).Value;
			case StatusCondition.ParityEven:
				return context.GetFlag(Eflags.Parity).Value;
			case StatusCondition.ParityOdd:
				return !context.GetFlag(Eflags.Parity).Value;
			case StatusCondition.Less:
				// Signed less is Sign differing from Overflow. For example, cmp -1, 1 gives -2
				// with Sign set and no overflow, so the expression is true.
				return Expression.Inequality(context.GetFlag(Eflags.Sign).Value, context.GetFlag(Eflags.Overflow).Value);
			case StatusCondition.GreaterOrEqual:
				return Expression.Equality(context.GetFlag(Eflags.Sign).Value, context.GetFlag(Eflags.Overflow).Value);
			case StatusCondition.LessOrEqual:
				return Expression.op_LogicalOr(context.GetFlag(Eflags.Zero).Value, Expression.Inequality(context.GetFlag(Eflags.Sign).Value, context.GetFlag(Eflags.Overflow).Value));
			case StatusCondition.Greater:
				// Signed greater needs Zero clear and Sign equal to Overflow. For example, cmp 5,
				// 5 fails on Zero, and cmp 7, 5 succeeds.
				return Expression.op_LogicalAnd(!context.GetFlag(Eflags.Zero).Value, Expression.Equality(context.GetFlag(Eflags.Sign).Value, context.GetFlag(Eflags.Overflow).Value));
			default:
				throw new ArgumentException("Invalid condition", "condition");
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null procedure before it does any disassembly.
		/// Otherwise it returns every statement the handlers added, in instruction order.
		/// </summary>
		public static NativeProcedureDecompilation Decompile(NativeProcedureInfo procedure)
		{
			if(procedure == null)
				throw new ArgumentNullException("procedure");

			var disasm = procedure.Disassemble();
			// The return register is chosen here from the module's bitness. HandleReturn reads it
			// later to decide which value a ret returns.
			var context = new NativeDecompilationContext(disasm, procedure.Module.Is64Bit ? Registers.RAX : Registers.EAX);

			// MoveNext advances the context, and the handlers then read CurrentInstruction and
			// CurrentOffset from it rather than taking them as loop variables.
			while(context.MoveNext())
			{
				var instr = context.CurrentInstruction;

				try
				{
					Action<Ia32Instruction, NativeDecompilationContext> handlerMethod;

					if(_mnemonicHandlerTable.TryGetValue(instr.OpCode.Mnemonic, out handlerMethod))
					{
						handlerMethod(instr, context);
					}
					else
					{
						// This instruction has no specific handler, just output the pseudo-instruction to the decompiled program
						var args = new Expression[instr.Operands.Length];

						// Each operand becomes an expression argument of the pseudo-instruction,
						// and the arguments keep their operand order.
						for(int i = 0; i < instr.Operands.Length; ++i)
						{
							args[i] = context.OperandToLineage(instr.Operands[i]).Value;
						}

						var stmt = new InstructionStatement(instr, args);
						context.Statements.Add(stmt);
					}
				}
				catch(Exception ex)
				{
					throw new DecompilationException(context.CurrentInstruction, ex);
				}
			}

			return new NativeProcedureDecompilation(procedure, context.Statements);
		}

		/// <summary>
		/// A move onto the same operand leaves the context untouched. Otherwise the destination
		/// takes the source's value expression and inferred type, and the source lineage is
		/// recorded as its parent.
		/// </summary>
		private static void HandleMov(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			if(Object.Equals(instruction.Operands[0], instruction.Operands[1]))
				return; // MOV reg, reg

			var lineage = context.LoadOperand(instruction.Operands[1]);
			context.SetOperand(instruction.Operands[0], lineage.Value, lineage.InferredType, lineage);
		}

		private static void HandleMovzx(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// The value expression is passed through unchanged; only the inferred type records the
			// zero-extension. For example, movzx eax, al types eax as Byte, not as a 32-bit
			// integer.
			var lineage = context.LoadOperand(instruction.Operands[1]);
			context.SetOperand(instruction.Operands[0], lineage.Value, GetTypeForOperandSize(instruction.Operands[1].Size, false), lineage);
		}

		private static void HandleMovsx(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// The same as movzx, except that the type is the signed integer of the source width.
			// For example, movsx eax, word ptr [x] is typed Int16.
			var lineage = context.LoadOperand(instruction.Operands[1]);
			context.SetOperand(instruction.Operands[0], lineage.Value, GetTypeForOperandSize(instruction.Operands[1].Size, true), lineage);
		}

		private static void HandleLea(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			var lineage = context.LoadOperand(instruction.Operands[1]);
			// LEA yields the address itself, not the memory there: the address of *(address), or
			// base + offset for base[offset]. It is given the pointer-sized type IntPtr, whatever
			// the destination's width.
			var indexer = lineage.Value as IndexerExpression;
			var address = indexer != null ? indexer.Arguments[0] + indexer.Arguments[1] : ((IndirectExpression)lineage.Value).Address;
			context.SetOperand(instruction.Operands[0], address, SystemTypes.IntPtr, lineage);
		}

		/// <summary>
		/// Both operands are loaded before either one is stored. If the stores ran first, the
		/// second store would read the value just written and both operands would end up equal.
		/// </summary>
		private static void HandleXchg(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			if(Object.Equals(instruction.Operands[0], instruction.Operands[1]))
				return; // XCHG reg, reg

			var op0lineage = context.LoadOperand(instruction.Operands[0]);
			var op1lineage = context.LoadOperand(instruction.Operands[1]);
			context.SetOperand(instruction.Operands[0], op1lineage.Value, op1lineage.InferredType, op1lineage);
			context.SetOperand(instruction.Operands[1], op0lineage.Value, op0lineage.InferredType, op0lineage);
		}

		/// <summary>
		/// Skips the case where both operands are the same, since either outcome leaves the
		/// destination as it was. The result takes the source's inferred type and keeps both
		/// lineages as parents.
		/// </summary>
		private static void HandleConditionalMove(Ia32Instruction instruction, NativeDecompilationContext context, StatusCondition condition)
		{
			if(Object.Equals(instruction.Operands[0], instruction.Operands[1]))
				return;

			var cond = GetStatusConditionExpression(condition, context);
			var srcLineage = context.LoadOperand(instruction.Operands[1]);
			var destLineage = context.LoadOperand(instruction.Operands[0]);

			// The destination keeps its value when the condition fails, so it becomes
			// "cond ? source : destination".
			context.SetOperand(instruction.Operands[0], new ConditionalExpression(cond, srcLineage.Value, destLineage.Value), srcLineage.InferredType, srcLineage, destLineage);
		}

		// CMOVcc
		private static void HandleCmovo(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// Each CMOVcc wrapper differs only in the StatusCondition it passes to
			// HandleConditionalMove.
			HandleConditionalMove(instruction, context, StatusCondition.Overflow);
		}

		private static void HandleCmovno(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.NotOverflow);
		}

		private static void HandleCmovb(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.Below);
		}

		private static void HandleCmovae(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.AboveOrEqual);
		}

		private static void HandleCmove(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.Equal);
		}

		private static void HandleCmovne(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.NotEqual);
		}

		private static void HandleCmovbe(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.BelowOrEqual);
		}

		private static void HandleCmova(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.Above);
		}

		private static void HandleCmovs(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.Sign);
		}

		private static void HandleCmovns(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.NotSign);
		}

		private static void HandleCmovp(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.ParityEven);
		}

		private static void HandleCmovnp(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.ParityOdd);
		}

		private static void HandleCmovl(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.Less);
		}

		private static void HandleCmovge(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.GreaterOrEqual);
		}

		private static void HandleCmovle(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.LessOrEqual);
		}

		private static void HandleCmovg(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalMove(instruction, context, StatusCondition.Greater);
		}

		private static void HandleAdd(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			var destinationRegister = instruction.Operands[0] as Register;
			var sourceImmediate = instruction.Operands[1] as ImmediateOperand;

			// This applies only when the destination is the stack pointer and the source is an
			// immediate, for example add esp, 0x10, which deallocates 16 bytes. It emits no
			// expression and leaves the flags alone, while add esp, ebx falls through to ordinary
			// arithmetic.
			if(destinationRegister != null && context.IsStackPointer(destinationRegister) && sourceImmediate != null)
			{
				// Positively increasing the stack space available -> dealloc stack frame
				context.DeallocateStackFrame((int)sourceImmediate.Value);
			}
			else
			{
				var op0lineage = context.LoadOperand(instruction.Operands[0]);
				var op1lineage = context.LoadOperand(instruction.Operands[1]);

				var op0 = op0lineage.Value;
				var op1 = op1lineage.Value;

				// The result is typed by the destination's old inferred type. SetOperand returns
				// the new lineage, which feeds the arithmetic flags directly.
				var result = context.SetOperand(instruction.Operands[0], op0 + op1, op0lineage.InferredType, op0lineage, op1lineage);

				context.SetArithmeticFlags(result);
			}
		}

		private static void HandleSub(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			var destinationRegister = instruction.Operands[0] as Register;
			var sourceImmediate = instruction.Operands[1] as ImmediateOperand;

			// For example, sub esp, 0x20 allocates a 32-byte frame instead of producing a
			// subtraction. The immediate is narrowed to int first.
			if(destinationRegister != null && context.IsStackPointer(destinationRegister) && sourceImmediate != null)
			{
				// Decreasing the stack pointer -> alloc stack frame
				context.AllocateStackFrame((int)sourceImmediate.Value);
			}
			else
			{
				var op0lineage = context.LoadOperand(instruction.Operands[0]);
				var op1lineage = context.LoadOperand(instruction.Operands[1]);

				var op0 = op0lineage.Value;
				var op1 = op1lineage.Value;

				context.SetOperand(instruction.Operands[0], op0 - op1, op0lineage.InferredType, op0lineage, op1lineage);

				// Unlike the add handler, this reloads the destination after storing it, and that
				// reloaded lineage drives the arithmetic flags.
				var result = context.LoadOperand(instruction.Operands[0]);
				context.SetArithmeticFlags(result);
			}
		}

		private static void HandleAnd(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			var op0lineage = context.LoadOperand(instruction.Operands[0]);
			var op1lineage = context.LoadOperand(instruction.Operands[1]);

			var op0 = op0lineage.Value;
			var op1 = op1lineage.Value;

			// Matches only a literal zero immediate of the same size as the source. A register
			// source that happens to hold zero takes the general path.
			if(instruction.Operands[1].Equals(new ImmediateOperand(instruction.Operands[1].Size, 0)))
			{
				// The result is a known zero with no parent lineages, so the destination no longer
				// depends on its old value. Zero has no set bits, which gives Zero and Parity true
				// and Sign false.
				context.SetOperand(instruction.Operands[0], ConstantExpression.ZeroInt, op0lineage.InferredType);
				context.SetFlag(Eflags.Zero, BooleanConstantExpression.True);
				context.SetFlag(Eflags.Parity, BooleanConstantExpression.True);
				context.SetFlag(Eflags.Sign, BooleanConstantExpression.False);
			}
			else
			{
				context.SetOperand(instruction.Operands[0], op0 & op1, op0lineage.InferredType, op0lineage, op1lineage);

				var result = context.LoadOperand(instruction.Operands[0]);
				context.SetLogicalFlags(result);
			}

			// Overflow and Carry are cleared on both paths, as x86 logical instructions do.
			context.SetFlag(Eflags.Overflow, BooleanConstantExpression.False);
			context.SetFlag(Eflags.Carry, BooleanConstantExpression.False);
		}

		private static void HandleXor(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			var op0lineage = context.LoadOperand(instruction.Operands[0]);
			var op1lineage = context.LoadOperand(instruction.Operands[1]);

			var op0 = op0lineage.Value;
			var op1 = op1lineage.Value;

			// XOR reg, reg is a nice stylized way of saying reg = 0
			if(op0.Equals(op1))
			{
				context.SetOperand(instruction.Operands[0], ConstantExpression.ZeroInt, op0lineage.InferredType);
				context.SetFlag(Eflags.Zero, BooleanConstantExpression.True);
				context.SetFlag(Eflags.Parity, BooleanConstantExpression.True);
				context.SetFlag(Eflags.Sign, BooleanConstantExpression.False);
			}
			else
			{
				// Expression has no ^ operator, so the exclusive or is built directly.
				context.SetOperand(instruction.Operands[0], new BinaryOperationExpression(op0, op1, ExpressionOperator.BitwiseExclusiveOr, null), op0lineage.InferredType, op0lineage, op1lineage);

				var result = context.LoadOperand(instruction.Operands[0]);
				context.SetLogicalFlags(result);
			}

			context.SetFlag(Eflags.Overflow, BooleanConstantExpression.False);
			context.SetFlag(Eflags.Carry, BooleanConstantExpression.False);
		}

		/// <summary>
		/// Builds op0 - op1 as a lineage stamped with the current offset but never stores it. Only
		/// the flags change, and a following conditional jump or move reads them.
		/// </summary>
		private static void HandleCmp(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			var op0lineage = context.LoadOperand(instruction.Operands[0]);
			var op1lineage = context.LoadOperand(instruction.Operands[1]);

			var op0 = op0lineage.Value;
			var op1 = op1lineage.Value;

			var subtraction = op0 - op1;
			var lineage = new NativeVariableLineage(subtraction, context.CurrentOffset, op0lineage.InferredType, op0lineage, op1lineage);

			context.SetArithmeticFlags(lineage);
		}

		private static void HandleTest(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			var op0lineage = context.LoadOperand(instruction.Operands[0]);
			var op1lineage = context.LoadOperand(instruction.Operands[1]);

			var op0 = op0lineage.Value;
			var op1 = op1lineage.Value;

			// With a zero mask the AND result is known to be zero, so the flags are set to
			// constants. The lineage built here feeds nothing further.
			if(instruction.Operands[1].Equals(new ImmediateOperand(instruction.Operands[1].Size, 0)))
			{
				var lineage = new NativeVariableLineage(ConstantExpression.ZeroInt, context.CurrentOffset, op0lineage.InferredType);
				context.SetFlag(Eflags.Zero, BooleanConstantExpression.True);
				context.SetFlag(Eflags.Parity, BooleanConstantExpression.True);
				context.SetFlag(Eflags.Sign, BooleanConstantExpression.False);
			}
			else
			{
				// As in the and handler, but the result only drives the logical flags and the
				// destination stays as it was.
				var lineage = new NativeVariableLineage(op0 & op1, context.CurrentOffset, op0lineage.InferredType, op0lineage, op1lineage);
				context.SetLogicalFlags(lineage);
			}

			context.SetFlag(Eflags.Overflow, BooleanConstantExpression.False);
			context.SetFlag(Eflags.Carry, BooleanConstantExpression.False);
		}

		private static void HandlePush(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// Pushes both the value expression and its inferred type, so a later pop can restore
			// the type as well as the value.
			var op = context.LoadOperand(instruction.Operands[0]);
			context.Push(op.Value, op.InferredType);
		}

		private static void HandlePop(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// Whatever the context's stack hands back is written to the destination without a
			// parent lineage. For example, push eax followed by pop ebx gives ebx eax's value
			// expression and type.
			var stackValue = context.Pop();
			context.SetOperand(instruction.Operands[0], stackValue.Value, stackValue.InferredType);
		}

		// JMP rel32
		private static void HandleJump(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// As in the return handler, OnBranching runs before the branch statement is added, so
			// anything it records comes ahead of the jump. The label text is the operand's own
			// ToString.
			context.OnBranching();

			context.Statements.Add(new BranchStatement(new Label(instruction.Operands[0].ToString())));
		}

		// CALL rel32
		private static void HandleCall(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// The target expression comes from OperandToLineage, as in the fallback path.
			// SetCallResult runs only after the call statement is added, so the context's
			// post-call state follows the call.
			context.OnBranching();
			var target = context.OperandToLineage(instruction.Operands[0]);
			var stmt = new CallStatement(target.Value);
			context.Statements.Add(stmt);
			context.SetCallResult();
		}

		private static void HandleReturn(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// Control leaves the block here, so the pending values are assigned before the return
			// rather than after it. The return value is whatever is tracked for the return
			// register (EAX or RAX, by the procedure's width) when the ret is reached.
			context.OnBranching();
			var returnValue = context.LoadOperand(context.ReturnRegister);
			var returnStmt = new ReturnStatement(returnValue.Value);

			context.Statements.Add(returnStmt);
		}

		private static void HandleConditionalJump(Ia32Instruction instruction, NativeDecompilationContext context, StatusCondition condition)
		{
			var target = (JumpTarget) instruction.Operands[0];

			context.OnBranching();

			// The flags are read after OnBranching, so the condition reflects the context's state
			// at the branch point.
			var conditionExpr = GetStatusConditionExpression(condition, context);
			var conditional = new ConditionStatement(conditionExpr);
			// The label is the target offset in uppercase hex, so offset 4198 becomes "1066". The
			// true branch holds only the jump, and the statements that follow act as the
			// fall-through path.
			conditional.TrueStatements.Add(new BranchStatement(new Label(target.TargetOffset.ToString("X"))));
			context.Statements.Add(conditional);
		}

		// Jump (JMP) handlers are defined here
		private static void HandleJmpo(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			// Each Jcc wrapper differs only in the StatusCondition it passes to
			// HandleConditionalJump.
			HandleConditionalJump(instruction, context, StatusCondition.Overflow);
		}

		private static void HandleJmpno(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.NotOverflow);
		}

		private static void HandleJmpb(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.Below);
		}

		private static void HandleJmpae(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.AboveOrEqual);
		}

		private static void HandleJmpe(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.Equal);
		}

		private static void HandleJmpne(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.NotEqual);
		}

		private static void HandleJmpbe(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.BelowOrEqual);
		}

		private static void HandleJmpa(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.Above);
		}

		private static void HandleJmps(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.Sign);
		}

		private static void HandleJmpns(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.NotSign);
		}

		private static void HandleJmpp(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.ParityEven);
		}

		private static void HandleJmpnp(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.ParityOdd);
		}

		private static void HandleJmpl(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.Less);
		}

		private static void HandleJmpge(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.GreaterOrEqual);
		}

		private static void HandleJmple(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.LessOrEqual);
		}

		private static void HandleJmpg(Ia32Instruction instruction, NativeDecompilationContext context)
		{
			HandleConditionalJump(instruction, context, StatusCondition.Greater);
		}
	}
}
