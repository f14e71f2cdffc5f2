using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Melravik.Lexical.Expressions;
using Melravik.PeInspector.Reflection.Disassembly.Flow;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// This part decompiles a method body into statements of the Lexical model: a pre-pass finds
    /// the branches, blocks and variable references of the IL, then the flow analyzers rebuild
    /// the structured statements, calling the opcode handler for each instruction.
    /// </summary>
    internal static partial class MsilDecompiler
    {
        /// <summary>
        /// Decompilations by method, so that the source view, the code metrics and the anonymous
        /// methods met in other methods decompile a method once.
        /// </summary>
        private static readonly ConditionalWeakTable<MethodBase, MethodDecompilation> Decompilations = new ConditionalWeakTable<MethodBase, MethodDecompilation>();

        /// <summary>
        /// Decompiles the method's body. Throws <see cref="ArgumentException"/> for a method
        /// without a body, <see cref="NotSupportedException"/> for an instruction that has no
        /// source form here, and <see cref="InvalidOperationException"/> for a control flow or
        /// stack shape the flow analyzers do not follow.
        /// </summary>
        public static MethodDecompilation Decompile(MethodBase method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            return Decompilations.GetValue(method, DecompileBody);
        }

        private static MethodDecompilation DecompileBody(MethodBase method)
        {
            if (!HasMethodBody(method))
                throw new ArgumentException(String.Format(Messages.MethodHasNoBodyMessage, method.Name), "method");

            var instructions = GetMsilInstructions(method);
            var context = new MsilDecompilationContext(method, instructions, HandleInstruction);
            Prepare(context);

            // The enumerator starts before the first instruction.
            context.Advance();

            var constructorFlow = method is ConstructorInfo ? new ConstructorFlowAnalyzer(context, context.MethodLength) : null;
            var methodFlow = constructorFlow ?? new MethodFlowAnalyzer(context, context.MethodLength);
            methodFlow.Analyze();

            var decompilation = new MethodDecompilation(method, methodFlow.Statements, context.StatementFrameTable, GetMetrics(context), context.LocalVariables, context.ParameterVariables);
            if (constructorFlow != null)
            {
                decompilation.Constructor = constructorFlow.Constructor;
                decompilation.ConstructorArguments = constructorFlow.ConstructorArguments;
                decompilation.InitializesObject = constructorFlow.InitializesObject;
            }
            return decompilation;
        }

        /// <summary>
        /// The code metrics of the decompiled method, by display name. The cyclomatic complexity
        /// counts one path plus one for each conditional branch and each further switch target.
        /// </summary>
        private static IDictionary<string, object> GetMetrics(MsilDecompilationContext context)
        {
            var decisions = context.Transitions.Sum(t => t is MsilSwitch ? ((MsilSwitch)t).TargetOffsets.Select(o => o.TargetOffset).Distinct().Count() : t.IsConditional ? 1 : 0);

            var metrics = new Dictionary<string, object>();
            metrics[Messages.IlSizeMetric] = context.MethodLength;
            metrics[Messages.InstructionsMetric] = context.Instructions.Count();
            metrics[Messages.StatementsMetric] = context.StatementCount;
            metrics[Messages.LocalVariablesMetric] = context.MethodBody.LocalVariables.Count;
            metrics[Messages.MaxStackSizeMetric] = context.MethodBody.MaxStackSize;
            metrics[Messages.ExceptionClausesMetric] = context.MethodBody.ExceptionHandlingClauses.Count;
            metrics[Messages.CyclomaticComplexityMetric] = 1 + decisions;
            return metrics;
        }

        /// <summary>
        /// The pre-pass: a transition for each branch and switch, the block starts (the first
        /// instruction, branch targets, the instruction after each jump, return or throw, and the
        /// bounds of the protected regions and handlers), the blocks between them, and a
        /// reference for each use of a local or an argument. Compiler temporaries, which source
        /// never declares, count as declared from the start.
        /// </summary>
        private static void Prepare(MsilDecompilationContext context)
        {
            Action<int> markBlockStart = offset =>
            {
                if (offset < context.MethodLength)
                    context.MarkBlockStartOffset(offset);
            };

            markBlockStart(0);
            foreach (var instruction in context.Instructions)
            {
                var flowControl = instruction.OpCode.FlowControl;
                if (flowControl == FlowControl.Branch || flowControl == FlowControl.Cond_Branch)
                {
                    var targets = instruction.Operand as MsilBranchTarget[];
                    if (targets != null)
                    {
                        context.Transitions.Add(new MsilSwitch(instruction.Offset, targets));
                        foreach (var target in targets)
                            markBlockStart(target.TargetOffset);
                    }
                    else
                    {
                        var target = (MsilBranchTarget)instruction.Operand;
                        context.Transitions.Add(new MsilBranch(instruction.Offset, target.TargetOffset, flowControl == FlowControl.Cond_Branch));
                        markBlockStart(target.TargetOffset);
                    }
                }

                // endfinally and endfilter are returns by their flow control.
                if (flowControl == FlowControl.Branch || flowControl == FlowControl.Cond_Branch || flowControl == FlowControl.Return || flowControl == FlowControl.Throw)
                    markBlockStart(instruction.NextOffset);

                MsilVariableReferenceType referenceType;
                var variable = GetReferencedVariable(context, instruction, out referenceType);
                if (variable != null)
                    context.VariableReferences.Add(new MsilVariableReference(variable, instruction.Offset, referenceType));
            }

            foreach (var clause in context.MethodBody.ExceptionHandlingClauses)
            {
                markBlockStart(clause.TryOffset);
                markBlockStart(clause.TryOffset + clause.TryLength);
                markBlockStart(clause.HandlerOffset);
                markBlockStart(clause.HandlerOffset + clause.HandlerLength);
                if (clause.Flags == ExceptionHandlingClauseOptions.Filter)
                    markBlockStart(clause.FilterOffset);
            }

            var blockStarts = context.BlockStartOffsets.OrderBy(offset => offset).ToList();
            for (var i = 0; i < blockStarts.Count; i++)
                context.Blocks.Add(new MsilBlock(blockStarts[i], i + 1 < blockStarts.Count ? blockStarts[i + 1] : context.MethodLength));

            foreach (var local in context.LocalVariables)
            {
                if (IsDecisionTemporary(context, local) || IsReturnTemporary(context, local) || IsLinqParameterLocal(context, local))
                    context.DeclaredVariables.Add(local);
            }
        }

        /// <summary>
        /// The local or argument that a ldloc, stloc, ldloca, ldarg, starg or ldarga instruction
        /// uses, or null for other instructions and for "this".
        /// </summary>
        private static Variable GetReferencedVariable(MsilDecompilationContext context, Instruction instruction, out MsilVariableReferenceType referenceType)
        {
            var name = instruction.OpCode.Name;
            referenceType = name.StartsWith("ldloca", StringComparison.Ordinal) || name.StartsWith("ldarga", StringComparison.Ordinal)
                ? MsilVariableReferenceType.Address
                : name.StartsWith("st", StringComparison.Ordinal) ? MsilVariableReferenceType.Store : MsilVariableReferenceType.Load;

            if (name.StartsWith("ldloc", StringComparison.Ordinal) || name.StartsWith("stloc", StringComparison.Ordinal))
                return context.LocalVariables[VariableIndex(instruction)];

            if (name.StartsWith("ldarg", StringComparison.Ordinal) || name.StartsWith("starg", StringComparison.Ordinal))
            {
                var index = VariableIndex(instruction);
                // Argument 0 of an instance method is "this", which no parameter stands for.
                if (!context.Method.IsStatic)
                    index--;
                return index < 0 ? null : context.ParameterVariables[index];
            }

            return null;
        }

        /// <summary>
        /// The index of the local or argument: the operand of the short and long forms, the digit
        /// of the forms that name it (ldloc.2).
        /// </summary>
        internal static int VariableIndex(Instruction instruction)
        {
            if (instruction.Operand is byte)
                return (byte)instruction.Operand;
            if (instruction.Operand is int)
                return (int)instruction.Operand;

            var name = instruction.OpCode.Name;
            return name[name.Length - 1] - '0';
        }

        private static List<MsilVariableReference> GetReferences(MsilDecompilationContext context, Variable variable)
        {
            return context.VariableReferences.Where(reference => reference.Variable == variable).ToList();
        }

        /// <summary>
        /// A local stored once and loaded by the very next instruction and nowhere else, as debug
        /// builds compile each condition (stloc.N; ldloc.N; brfalse): the value is kept as a
        /// decision and the local is not written. A load that starts a block (a loop's head) may
        /// run more often than the store, so that local stays.
        /// </summary>
        private static bool IsDecisionTemporary(MsilDecompilationContext context, LocalVariable local)
        {
            var references = GetReferences(context, local);

            return references.Count == 2
                && references[0].Type == MsilVariableReferenceType.Store
                && references[1].Type == MsilVariableReferenceType.Load
                && context.GetInstructionAt(references[0].Offset).NextOffset == references[1].Offset
                && !context.BlockStartOffsets.Contains(references[1].Offset);
        }

        /// <summary>
        /// A local that only carries the return value: every load is followed by ret, and every
        /// store by that load or by a jump to it, as debug builds return and as a return from a
        /// protected region goes (stloc.N; leave L; ... L: ldloc.N; ret). Each store is then a
        /// return statement.
        /// </summary>
        private static bool IsReturnTemporary(MsilDecompilationContext context, LocalVariable local)
        {
            var references = GetReferences(context, local);

            return references.Any(reference => reference.Type == MsilVariableReferenceType.Load)
                && references.All(reference => reference.Type == MsilVariableReferenceType.Store
                    ? IsReturnOf(context, local, context.GetInstructionAt(reference.Offset).NextOffset)
                    : reference.Type == MsilVariableReferenceType.Load && context.GetInstructionAt(context.GetInstructionAt(reference.Offset).NextOffset).OpCode == OpCodes.Ret);
        }

        /// <summary>
        /// True when the instruction at the offset, or the one an unconditional jump there leads
        /// to, loads the local and is followed by ret.
        /// </summary>
        private static bool IsReturnOf(MsilDecompilationContext context, LocalVariable local, int offset)
        {
            var instruction = context.GetInstructionAt(offset);
            if (instruction.OpCode.FlowControl == FlowControl.Branch)
                instruction = context.GetInstructionAt(((MsilBranchTarget)instruction.Operand).TargetOffset);

            MsilVariableReferenceType referenceType;
            return GetReferencedVariable(context, instruction, out referenceType) == local
                && referenceType == MsilVariableReferenceType.Load
                && instruction.NextOffset < context.MethodLength
                && context.GetInstructionAt(instruction.NextOffset).OpCode == OpCodes.Ret;
        }

        /// <summary>
        /// A local holding the ParameterExpression of an expression tree lambda: each store
        /// follows a call to Expression.Parameter.
        /// </summary>
        private static bool IsLinqParameterLocal(MsilDecompilationContext context, LocalVariable local)
        {
            var stores = GetReferences(context, local).Where(reference => reference.Type == MsilVariableReferenceType.Store).ToList();

            return stores.Count > 0 && stores.All(store =>
            {
                var previous = context.GetInstructionJustBefore(store.Offset);
                return previous != null && previous.OpCode == OpCodes.Call && IsMethod(previous.Operand as MethodBase, LinqExpressionTypeName, "Parameter");
            });
        }

        /// <summary>
        /// Gives the expression the form of a value of the type where the IL does not tell them
        /// apart: an int constant becomes an enum member, a char or a bool, 0 that was not boxed
        /// becomes null for a reference type, and a conditional of bools becomes &amp;&amp; or || (see
        /// <see cref="Expression.CoerceTo"/>). Types read from metadata are mapped to the
        /// runtime's primitive types, which the constants are made of.
        /// </summary>
        public static Expression CoerceExpression(Expression expression, Type type, MsilDecompilationContext context)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");
            if (type == null || type.IsByRef || type.IsGenericParameter)
                return expression;

            var constant = expression as ConstantExpression;
            if (constant != null && constant.Value is int)
            {
                if (type.IsEnum)
                    return new EnumConstantExpression(constant, type);
                if (!type.IsValueType && !type.IsPointer && (int)constant.Value == 0 && (context == null || !context.BoxedValues.Any(boxed => boxed == expression)))
                    return NullConstantExpression.Instance;
            }

            // Only a primitive target changes a value's form; coercing to another type would drop
            // an enum member's type.
            var runtimeType = type.FullName == null ? null : Type.GetType(type.FullName, false);
            return runtimeType != null && runtimeType.IsPrimitive ? expression.CoerceTo(runtimeType) : expression;
        }
    }
}
