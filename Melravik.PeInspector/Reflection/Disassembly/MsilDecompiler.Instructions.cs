using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.Mirror.CliMetadata;
using Label = Melravik.Lexical.Coding.Label;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// This part is the opcode handler: it turns one instruction into expressions on the
    /// evaluation stack or statements of the active block (ECMA-335 Partition III).
    /// </summary>
    internal static partial class MsilDecompiler
    {
        private const string LinqExpressionTypeName = "System.Linq.Expressions.Expression";

        /// <summary>
        /// The one expression for "this" in all decompiled methods, so that references to a field
        /// of "this" compare equal.
        /// </summary>
        private static readonly InstanceReferenceExpression ThisReference = new InstanceReferenceExpression();

        private static readonly PropertyInfo ArrayLengthProperty = SystemTypes.Array.GetProperty("Length");

        /// <summary>
        /// The flow analyzers call this for each instruction before they look at its control flow,
        /// and advance past it themselves. A conditional branch leaves the condition on which it
        /// is taken; a switch leaves its selector.
        /// </summary>
        private static void HandleInstruction(MsilDecompilationContext context)
        {
            var instruction = context.CurrentInstruction;
            var name = instruction.OpCode.Name;
            var operand = instruction.Operand;
            var stack = context.Stack;

            // A goto to a later offset gets its label where that offset's code starts.
            Label label;
            if (context.Statements != null && context.LabelTable.TryGetValue(instruction.Offset, out label))
                context.RecordStatement(new LabelStatement(label));

            Expression value;
            MsilEvaluationStackEntry entry;
            switch (name)
            {
                case "nop": case "break": case "volatile.": case "tail.": case "constrained.": case "unaligned.": case "readonly.":
                case "br": case "br.s": case "leave": case "leave.s": case "switch": case "endfinally": case "endfilter":
                    return;

                case "ldnull":
                    stack.PushStackEntry(NullConstantExpression.Instance, SystemTypes.Object);
                    return;
                case "ldc.i4.m1": case "ldc.i4.0": case "ldc.i4.1": case "ldc.i4.2": case "ldc.i4.3": case "ldc.i4.4": case "ldc.i4.5": case "ldc.i4.6": case "ldc.i4.7": case "ldc.i4.8":
                    stack.PushStackEntry(ConstantExpression.FromValue(name == "ldc.i4.m1" ? -1 : name[name.Length - 1] - '0'), SystemTypes.Int32);
                    return;
                case "ldc.i4.s":
                    stack.PushStackEntry(ConstantExpression.FromValue((int)(sbyte)operand), SystemTypes.Int32);
                    return;
                case "ldc.i4": case "ldc.i8": case "ldc.r4": case "ldc.r8": case "ldstr":
                    stack.PushStackEntry(ConstantExpression.FromValue(operand), operand.GetType());
                    return;

                case "ldarg.0": case "ldarg.1": case "ldarg.2": case "ldarg.3": case "ldarg.s": case "ldarg": case "ldarga.s": case "ldarga":
                    if (!context.Method.IsStatic && VariableIndex(instruction) == 0)
                    {
                        stack.PushStackEntry(ThisReference, context.Method.DeclaringType);
                        return;
                    }
                    MsilVariableReferenceType referenceType;
                    var parameter = (TypedVariable)GetReferencedVariable(context, instruction, out referenceType);
                    stack.PushStackEntry(new BoundVariableReferenceExpression(parameter), parameter.StaticVariableType);
                    return;
                case "starg.s": case "starg":
                    var argument = (TypedVariable)GetReferencedVariable(context, instruction, out referenceType);
                    entry = stack.PopStackEntry();
                    RecordStore(context, new BoundVariableReferenceExpression(argument), CoerceExpression(Resolve(context, entry.Expression), argument.StaticVariableType, context), entry.Expression);
                    return;

                case "ldloc.0": case "ldloc.1": case "ldloc.2": case "ldloc.3": case "ldloc.s": case "ldloc": case "ldloca.s": case "ldloca":
                    LoadLocal(context, context.LocalVariables[VariableIndex(instruction)]);
                    return;
                case "stloc.0": case "stloc.1": case "stloc.2": case "stloc.3": case "stloc.s": case "stloc":
                    StoreLocal(context, context.LocalVariables[VariableIndex(instruction)]);
                    return;

                case "ldfld": case "ldflda": case "ldsfld": case "ldsflda":
                    var field = (FieldInfo)operand;
                    Expression cachedDelegate;
                    if (name.StartsWith("lds", StringComparison.Ordinal) && context.AnonymousMethodDelegateTable.TryGetValue(field, out cachedDelegate))
                        stack.PushStackEntry(cachedDelegate, field.FieldType);
                    else
                        stack.PushStackEntry(new FieldReferenceExpression(name.StartsWith("lds", StringComparison.Ordinal) ? null : Pop(context), field), field.FieldType);
                    return;
                case "stfld": case "stsfld":
                    field = (FieldInfo)operand;
                    entry = stack.PopStackEntry();
                    value = CoerceExpression(Resolve(context, entry.Expression), field.FieldType, context);
                    RecordStore(context, new FieldReferenceExpression(name == "stsfld" ? null : Pop(context), field), value, entry.Expression);
                    return;

                case "add": case "add.ovf": case "add.ovf.un":
                    PushBinary(context, ExpressionOperator.Addition);
                    return;
                case "sub": case "sub.ovf": case "sub.ovf.un":
                    PushBinary(context, ExpressionOperator.Subtraction);
                    return;
                case "mul": case "mul.ovf": case "mul.ovf.un":
                    PushBinary(context, ExpressionOperator.Multiplication);
                    return;
                case "div": case "div.un":
                    PushBinary(context, ExpressionOperator.Division);
                    return;
                case "rem": case "rem.un":
                    PushBinary(context, ExpressionOperator.Modulus);
                    return;
                case "and":
                    PushBinary(context, ExpressionOperator.BitwiseAnd);
                    return;
                case "or":
                    PushBinary(context, ExpressionOperator.BitwiseOr);
                    return;
                case "xor":
                    PushBinary(context, ExpressionOperator.BitwiseExclusiveOr);
                    return;
                case "shl":
                    PushBinary(context, ExpressionOperator.ShiftLeft);
                    return;
                case "shr": case "shr.un":
                    PushBinary(context, ExpressionOperator.ShiftRight);
                    return;
                case "neg":
                    entry = PopEntry(context);
                    stack.PushStackEntry(new UnaryOperationExpression(entry.Expression, ExpressionOperator.Negation, null), entry.ExpressionType);
                    return;
                case "not":
                    entry = PopEntry(context);
                    stack.PushStackEntry(new UnaryOperationExpression(entry.Expression, ExpressionOperator.BitwiseComplement, null), entry.ExpressionType);
                    return;

                case "ceq":
                    PushComparison(context, ExpressionOperator.Equality);
                    return;
                case "cgt":
                    PushComparison(context, ExpressionOperator.GreaterThan);
                    return;
                case "cgt.un":
                    // Compilers test a reference against null with cgt.un.
                    PushComparison(context, stack.PeekExpression() is NullConstantExpression ? ExpressionOperator.Inequality : ExpressionOperator.GreaterThan);
                    return;
                case "clt": case "clt.un":
                    PushComparison(context, ExpressionOperator.LessThan);
                    return;

                case "brtrue": case "brtrue.s": case "brfalse": case "brfalse.s":
                    stack.PushStackEntry(GetTruthCondition(context, PopEntry(context), name.StartsWith("brtrue", StringComparison.Ordinal)), SystemTypes.Boolean);
                    return;
                case "beq": case "beq.s":
                    PushComparison(context, ExpressionOperator.Equality);
                    return;
                case "bne.un": case "bne.un.s":
                    PushComparison(context, ExpressionOperator.Inequality);
                    return;
                case "bge": case "bge.s": case "bge.un": case "bge.un.s":
                    PushComparison(context, ExpressionOperator.GreaterThanOrEqualTo);
                    return;
                case "bgt": case "bgt.s": case "bgt.un": case "bgt.un.s":
                    PushComparison(context, ExpressionOperator.GreaterThan);
                    return;
                case "ble": case "ble.s": case "ble.un": case "ble.un.s":
                    PushComparison(context, ExpressionOperator.LessThanOrEqualTo);
                    return;
                case "blt": case "blt.s": case "blt.un": case "blt.un.s":
                    PushComparison(context, ExpressionOperator.LessThan);
                    return;

                case "ret":
                    var returnType = context.Method is MethodInfo ? ((MethodInfo)context.Method).ReturnType : SystemTypes.Void;
                    // Without a value on the stack, a method with a result returned it through a
                    // local, whose stores are the return statements.
                    if (stack.ExpressionCount > 0)
                        context.RecordStatement(new ReturnStatement(CoerceExpression(Pop(context), returnType, context)));
                    else if (returnType.FullName == "System.Void")
                        context.RecordStatement(new ReturnStatement(null));
                    return;
                case "throw":
                    context.RecordStatement(new ThrowStatement(Pop(context)));
                    return;
                case "rethrow":
                    context.RecordStatement(new ThrowStatement());
                    return;

                case "dup":
                    entry = stack.PopStackEntry();
                    if (!IsDuplicatedInPlace(context, entry.Expression))
                        entry = HoldInLocal(context, entry);
                    stack.PushStackEntry(entry);
                    stack.PushStackEntry(entry);
                    return;
                case "pop":
                    // A value dropped after a call or a construction was computed for its side
                    // effects; any other (the caught exception at a catch's start) just goes.
                    value = Pop(context);
                    if (value is BoundFunctionCallExpression || value is NewObjectExpression)
                        context.RecordStatement(new ExpressionStatement(value));
                    return;

                case "call": case "callvirt":
                    Call(context, GetMethodOperand(instruction));
                    return;
                case "newobj":
                    NewObject(context, (ConstructorInfo)GetMethodOperand(instruction));
                    return;
                case "ldftn": case "ldvirtftn":
                    var target = GetMethodOperand(instruction) as MethodInfo;
                    if (target == null)
                        break;
                    if (name == "ldvirtftn")
                        Pop(context);
                    stack.PushStackEntry(new MethodReferenceExpression(target), SystemTypes.IntPtr);
                    return;

                case "newarr":
                    var elementType = (Type)operand;
                    stack.PushStackEntry(new NewArrayExpression(elementType, Pop(context)), elementType.MakeArrayType());
                    return;
                case "ldlen":
                    stack.PushStackEntry(new PropertyReferenceExpression(Pop(context), ArrayLengthProperty), SystemTypes.Int32);
                    return;
                case "ldelem.i1": case "ldelem.u1": case "ldelem.i2": case "ldelem.u2": case "ldelem.i4": case "ldelem.u4": case "ldelem.i8": case "ldelem.i": case "ldelem.r4": case "ldelem.r8": case "ldelem.ref": case "ldelem": case "ldelema":
                    value = Pop(context);
                    entry = PopEntry(context);
                    stack.PushStackEntry(new IndexerExpression(entry.Expression, new[] { value }), entry.ExpressionType.IsArray ? entry.ExpressionType.GetElementType() : SystemTypes.Object);
                    return;
                case "stelem.i1": case "stelem.i2": case "stelem.i4": case "stelem.i8": case "stelem.i": case "stelem.r4": case "stelem.r8": case "stelem.ref": case "stelem":
                    StoreElement(context);
                    return;

                case "castclass": case "isinst": case "unbox.any": case "unbox":
                    var type = (Type)operand;
                    stack.PushStackEntry(new CastExpression(Pop(context), type, name == "isinst"), type);
                    return;
                case "box":
                    // Boxing does not change the value's source form.
                    type = (Type)operand;
                    value = CoerceExpression(Pop(context), type, context);
                    context.BoxedValues.Add(value);
                    stack.PushStackEntry(value, type);
                    return;
                case "initobj":
                    // initobj clears the variable to the type's default, which is new T() for a
                    // value type.
                    type = (Type)operand;
                    value = new UnboundNewObjectExpression(new BoundTypeReference(type), new Expression[0]);
                    StoreThroughAddress(context, Pop(context), value, type);
                    return;
                case "ldobj": case "ldind.i1": case "ldind.u1": case "ldind.i2": case "ldind.u2": case "ldind.i4": case "ldind.u4": case "ldind.i8": case "ldind.i": case "ldind.r4": case "ldind.r8": case "ldind.ref":
                    entry = PopEntry(context);
                    stack.PushStackEntry(Dereference(entry.Expression), operand as Type ?? (entry.ExpressionType.HasElementType ? entry.ExpressionType.GetElementType() : SystemTypes.Object));
                    return;
                case "stobj": case "stind.i1": case "stind.i2": case "stind.i4": case "stind.i8": case "stind.i": case "stind.r4": case "stind.r8": case "stind.ref":
                    entry = stack.PopStackEntry();
                    RecordStore(context, Dereference(Pop(context)), Resolve(context, entry.Expression), entry.Expression);
                    return;
                case "sizeof":
                    stack.PushStackEntry(new SizeofExpression(new BoundTypeReference((Type)operand)), SystemTypes.Int32);
                    return;
                case "localloc":
                    stack.PushStackEntry(new LocalAllocExpression(Pop(context)), SystemTypes.IntPtr);
                    return;
                case "ldtoken":
                    PushToken(context, operand);
                    return;
                case "arglist":
                    // The handle of a vararg method's extra arguments, as C#'s __arglist.
                    stack.PushStackEntry(new ArgumentListExpression(), typeof(RuntimeArgumentHandle));
                    return;

                default:
                    if (name.StartsWith("conv.", StringComparison.Ordinal))
                    {
                        Convert(context, name);
                        return;
                    }
                    break;
            }

            throw new NotSupportedException(String.Format(Messages.UnsupportedInstructionMessage, name, instruction.Offset));
        }

        private static MethodBase GetMethodOperand(Instruction instruction)
        {
            var method = instruction.Operand as MethodBase;
            if (method == null)
                throw new NotSupportedException(String.Format(Messages.UnsupportedInstructionMessage, instruction.OpCode.Name, instruction.Offset));
            return method;
        }

        /// <summary>
        /// A field that caches an anonymous method's delegate stands for the anonymous method once
        /// the flow analyzers have recognised the caching code.
        /// </summary>
        private static Expression Resolve(MsilDecompilationContext context, Expression expression)
        {
            var fieldReference = expression as FieldReferenceExpression;
            Expression cachedDelegate;
            if (fieldReference != null && fieldReference.Instance == null && context.AnonymousMethodDelegateTable.TryGetValue(fieldReference.Field, out cachedDelegate))
                return cachedDelegate;
            return expression;
        }

        private static Expression Pop(MsilDecompilationContext context)
        {
            return Resolve(context, context.Stack.PopExpression());
        }

        private static MsilEvaluationStackEntry PopEntry(MsilDecompilationContext context)
        {
            var entry = context.Stack.PopStackEntry();
            return new MsilEvaluationStackEntry(Resolve(context, entry.Expression), entry.ExpressionType);
        }

        private static bool IsMethod(MethodBase method, string typeName, string name)
        {
            return method != null && method.Name == name && method.DeclaringType != null && method.DeclaringType.FullName == typeName;
        }

        /// <summary>
        /// The variable or element an address (ldloca, ldflda, ldelema) stands for, or an
        /// indirection through any other address.
        /// </summary>
        private static Expression Dereference(Expression address)
        {
            return address is BoundVariableReferenceExpression || address is FieldReferenceExpression || address is IndexerExpression || address is InstanceReferenceExpression
                ? address
                : new IndirectExpression(address);
        }

        /// <summary>
        /// Stores the value at the address. A local's address (ldloca) is stored as stloc stores
        /// it, which declares the local first.
        /// </summary>
        private static void StoreThroughAddress(MsilDecompilationContext context, Expression address, Expression value, Type type)
        {
            var local = address is BoundVariableReferenceExpression ? ((BoundVariableReferenceExpression)address).Variable as LocalVariable : null;
            if (local == null)
            {
                RecordStore(context, Dereference(address), value, value);
                return;
            }
            context.Stack.PushStackEntry(value, type);
            StoreLocal(context, local);
        }

        /// <summary>
        /// Records the assignment. When a copy of the stored value (dup) stays on the stack, as
        /// for x = y = v and for a cached delegate, the copy becomes a read of the target.
        /// </summary>
        private static void RecordStore(MsilDecompilationContext context, Expression target, Expression value, Expression storedExpression)
        {
            context.RecordStatement(new AssignmentStatement(target, value));

            var stack = context.Stack;
            if (stack.ExpressionCount > 0 && stack.PeekExpression() == storedExpression)
                stack.PushStackEntry(target, stack.PopStackEntry().ExpressionType);
        }

        /// <summary>
        /// True when dup may push the expression twice: a variable that nothing stores into while
        /// the copy waits, this or a constant; an
        /// address (ldflda, ldsflda, ldelema), which a local of the value's type cannot hold; a
        /// value the next instruction stores, whose copy the store makes a read of its target; a
        /// new array that element stores fill in; and a delegate cache field, whose test the flow
        /// analyzers recognise. Any other value would be computed once per copy.
        /// </summary>
        private static bool IsDuplicatedInPlace(MsilDecompilationContext context, Expression expression)
        {
            var previous = context.GetInstructionJustBefore(context.CurrentOffset).OpCode.Name;
            var next = context.GetInstructionAt(context.CurrentInstruction.NextOffset).OpCode.Name;
            var field = expression as FieldReferenceExpression;
            var reference = expression as BoundVariableReferenceExpression;
            return (reference != null && !IsStoredWhileWaiting(context, reference)) || expression is InstanceReferenceExpression || expression is ConstantExpression
                || previous == "ldflda" || previous == "ldsflda" || previous == "ldelema"
                || next.StartsWith("stloc", StringComparison.Ordinal) || next.StartsWith("starg", StringComparison.Ordinal) || next == "stsfld"
                || ((expression is NewArrayExpression || expression is NewImplicitArrayExpression) && next != "ldtoken")
                || (field != null && ReflectionExtensions.IsAnonymousDelegateCacheField(field.Field));
        }

        /// <summary>
        /// True when an instruction before the next branch stores into the duplicated local or
        /// argument while the copy still waits below (x++ as a value: ldloc x; dup; ldc.i4.1; add;
        /// stloc x), so that the copy would read the new value.
        /// </summary>
        private static bool IsStoredWhileWaiting(MsilDecompilationContext context, BoundVariableReferenceExpression reference)
        {
            MsilVariableReferenceType referenceType;
            var above = 1;
            for (var instruction = context.GetInstructionAt(context.CurrentInstruction.NextOffset); ; instruction = context.GetInstructionAt(instruction.NextOffset))
            {
                if (above > 0 && GetReferencedVariable(context, instruction, out referenceType) == reference.Variable && referenceType == MsilVariableReferenceType.Store)
                    return true;
                var flowControl = instruction.OpCode.FlowControl;
                var popCount = GetPopCount(instruction);
                if (popCount < 0 || popCount > above || flowControl == FlowControl.Branch || flowControl == FlowControl.Cond_Branch || flowControl == FlowControl.Return || flowControl == FlowControl.Throw)
                    return false;
                above += GetPushCount(instruction) - popCount;
            }
        }

        /// <summary>
        /// Declares a new local, named after the method's locals, that holds the value, and gives
        /// the entry that reads it.
        /// </summary>
        private static MsilEvaluationStackEntry HoldInLocal(MsilDecompilationContext context, MsilEvaluationStackEntry entry)
        {
            var local = new LocalVariable("$var" + context.LocalVariables.Count, new AddedLocalInfo(entry.ExpressionType));
            context.LocalVariables.Add(local);
            context.DeclaredVariables.Add(local);
            context.RecordStatement(new VariableDeclarationStatement(local) { Initializer = Resolve(context, entry.Expression) });
            return new MsilEvaluationStackEntry(new BoundVariableReferenceExpression(local), entry.ExpressionType);
        }

        /// <summary>
        /// The type of a local that the decompiler adds, which the method body does not declare.
        /// </summary>
        internal sealed class AddedLocalInfo : LocalVariableInfo
        {
            private readonly Type _type;

            public AddedLocalInfo(Type type)
            {
                _type = type;
            }

            public override Type LocalType { get { return _type; } }
        }

        private static void LoadLocal(MsilDecompilationContext context, LocalVariable local)
        {
            TypedVariable linqParameter;
            if (context.LinqParameterTable.TryGetValue(local, out linqParameter))
            {
                context.Stack.PushStackEntry(new BoundVariableReferenceExpression(linqParameter), local.StaticVariableType);
                return;
            }

            var decision = context.GetDecision(local);
            // A return value's local is loaded only to be returned; its stores were the returns.
            if (decision == null && IsReturnTemporary(context, local))
                return;

            context.Stack.PushStackEntry(decision ?? new BoundVariableReferenceExpression(local), local.StaticVariableType);
        }

        private static void StoreLocal(MsilDecompilationContext context, LocalVariable local)
        {
            var entry = context.Stack.PopStackEntry();
            var value = CoerceExpression(Resolve(context, entry.Expression), local.StaticVariableType, context);

            // Expression.Parameter(typeof(T), "x") makes the lambda parameter x of an expression
            // tree.
            MethodInfo factory;
            Expression[] arguments;
            if (LinqConverter.TryGetMethodCallInfo(value, out factory, out arguments) && IsMethod(factory, LinqExpressionTypeName, "Parameter")
                && arguments.Length == 2 && arguments[0] is TypeReferenceExpression && arguments[1] is StringConstantExpression)
            {
                context.LinqParameterTable[local] = new WorkspaceVariable(((StringConstantExpression)arguments[1]).TypedValue, ((TypeReferenceExpression)arguments[0]).Type);
                return;
            }

            if (IsDecisionTemporary(context, local))
            {
                context.RecordDecision(local, value);
                return;
            }

            if (IsReturnTemporary(context, local))
            {
                context.RecordStatement(new ReturnStatement(value));
                return;
            }

            // The first store declares the local where the flow analyzers did not.
            if (!context.DeclaredVariables.Contains(local))
            {
                context.DeclaredVariables.Add(local);
                context.RecordStatement(new VariableDeclarationStatement(local) { Initializer = value });
                if (context.Stack.ExpressionCount > 0 && context.Stack.PeekExpression() == entry.Expression)
                    context.Stack.PushStackEntry(new BoundVariableReferenceExpression(local), context.Stack.PopStackEntry().ExpressionType);
                return;
            }

            RecordStore(context, new BoundVariableReferenceExpression(local), value, entry.Expression);
        }

        /// <summary>
        /// An element store into a new array that is still on the stack (newarr; dup; index;
        /// value; stelem) fills in the array's initializer; the elements the IL leaves out keep
        /// their default. Other element stores are assignments; one into a new array that is still
        /// on the stack first holds that array in a local, so that it is made once.
        /// </summary>
        private static void StoreElement(MsilDecompilationContext context)
        {
            var entry = context.Stack.PopStackEntry();
            var value = Resolve(context, entry.Expression);
            var index = Pop(context);
            var array = context.Stack.PopExpression();
            var stack = context.Stack;

            var newArray = array as NewArrayExpression;
            var initializedArray = array as NewImplicitArrayExpression;
            var length = newArray == null ? null : newArray.Length as IntegerConstantExpression;
            var position = index as IntegerConstantExpression;
            if (stack.ExpressionCount > 0 && stack.PeekExpression() == array && position != null && (length != null || initializedArray != null))
            {
                var elementType = newArray != null ? newArray.ElementType : initializedArray.ElementType;
                var elements = initializedArray != null
                    ? initializedArray.Arguments.ToList()
                    : Enumerable.Range(0, length.TypedValue).Select(i => CoerceExpression(ConstantExpression.ZeroInt, elementType, context)).ToList();
                if (position.TypedValue < elements.Count)
                {
                    elements[position.TypedValue] = CoerceExpression(value, elementType, context);
                    stack.PushStackEntry(new NewImplicitArrayExpression(elementType, elements), stack.PopStackEntry().ExpressionType);
                    return;
                }
            }
            if (stack.ExpressionCount > 0 && stack.PeekExpression() == array && (newArray != null || initializedArray != null))
            {
                var held = HoldInLocal(context, stack.PopStackEntry());
                stack.PushStackEntry(held);
                array = held.Expression;
            }

            RecordStore(context, new IndexerExpression(array, new[] { index }), value, entry.Expression);
        }

        private static void PushBinary(MsilDecompilationContext context, ExpressionOperator @operator)
        {
            var right = Pop(context);
            var left = PopEntry(context);
            context.Stack.PushStackEntry(new BinaryOperationExpression(left.Expression, CoerceExpression(right, left.ExpressionType, context), @operator, null), left.ExpressionType);
        }

        /// <summary>
        /// Compares the two values on the stack. A comparison of a bool with false is its
        /// negation, as compilers write !x.
        /// </summary>
        private static void PushComparison(MsilDecompilationContext context, ExpressionOperator @operator)
        {
            var right = Pop(context);
            var left = PopEntry(context);
            right = CoerceExpression(right, left.ExpressionType, context);

            Expression comparison;
            if (@operator == ExpressionOperator.Equality && left.ExpressionType.FullName == "System.Boolean" && right == BooleanConstantExpression.False)
                comparison = !left.Expression;
            else
                comparison = new BinaryOperationExpression(left.Expression, right, @operator, null);
            context.Stack.PushStackEntry(comparison, SystemTypes.Boolean);
        }

        /// <summary>
        /// The condition on which brtrue (or brfalse) jumps: the bool itself (or its negation),
        /// or a test against null for a reference and against zero for a number.
        /// </summary>
        private static Expression GetTruthCondition(MsilDecompilationContext context, MsilEvaluationStackEntry entry, bool whenTrue)
        {
            var type = entry.ExpressionType;
            if (type.FullName == "System.Boolean")
            {
                var condition = CoerceExpression(entry.Expression, type, context);
                return whenTrue ? condition : !condition;
            }

            var zero = type.IsValueType && !type.IsGenericType ? CoerceExpression(ConstantExpression.ZeroInt, type, context) : NullConstantExpression.Instance;
            return whenTrue ? Expression.Inequality(entry.Expression, zero) : Expression.Equality(entry.Expression, zero);
        }

        private static Expression[] PopArguments(MsilDecompilationContext context, MethodBase method)
        {
            var parameters = method.GetParameters();
            var arguments = new Expression[parameters.Length];
            for (var i = parameters.Length - 1; i >= 0; i--)
                arguments[i] = CoerceExpression(Pop(context), parameters[i].ParameterType, context);
            return arguments;
        }

        /// <summary>
        /// A call of an instance method has the instance as its first argument. Calls that build
        /// expression trees and query operators over them are raised to lambdas and queries;
        /// typeof(T) is the type's token passed to Type.GetTypeFromHandle; the Get, Set and
        /// Address methods of a multi-dimensional array access an element.
        /// </summary>
        private static void Call(MsilDecompilationContext context, MethodBase callee)
        {
            var arguments = PopArguments(context, callee);
            var constructor = callee as ConstructorInfo;
            if (constructor != null)
            {
                // A constructor called on an address initializes the value there.
                StoreThroughAddress(context, Pop(context), new BoundConstructorExpression(constructor, arguments), constructor.DeclaringType);
                return;
            }

            var method = (MethodInfo)callee;
            if (!method.IsStatic)
                arguments = new[] { Pop(context) }.Concat(arguments).ToArray();

            Expression call = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method), arguments);
            if (IsMethod(method, "System.Type", "GetTypeFromHandle") && arguments[0] is TypeReferenceExpression)
                call = arguments[0];
            else if (method.DeclaringType != null && method.DeclaringType.IsArray && method.Name == "Set")
            {
                RecordStore(context, new IndexerExpression(arguments[0], arguments.Skip(1).Take(arguments.Length - 2).ToArray()), arguments.Last(), arguments.Last());
                return;
            }
            else if (method.DeclaringType != null && method.DeclaringType.IsArray && (method.Name == "Get" || method.Name == "Address"))
                call = new IndexerExpression(arguments[0], arguments.Skip(1).ToArray());
            else if (IsMethod(method, LinqExpressionTypeName, "Lambda"))
                call = RaiseLinqLambda(arguments) ?? call;
            else if (method.DeclaringType != null && method.DeclaringType.FullName == "System.Linq.Queryable")
                call = (Expression)LinqConverter.TryRaiseLinqQuery(method, arguments) ?? call;

            if (method.ReturnType.FullName == "System.Void")
                context.RecordStatement(new ExpressionStatement(call));
            else
                context.Stack.PushStackEntry(call, method.ReturnType);
        }

        /// <summary>
        /// Expression.Lambda(body, parameters): the body's factory calls raised to source form
        /// over the parameters made by Expression.Parameter, or null when some part has none.
        /// </summary>
        private static Expression RaiseLinqLambda(Expression[] arguments)
        {
            var parameterArray = arguments.Length == 2 ? arguments[1] : null;
            IList<Expression> parameterExpressions =
                parameterArray is NewImplicitArrayExpression ? ((NewImplicitArrayExpression)parameterArray).Arguments
                : parameterArray is NewArrayExpression || (parameterArray is BoundFunctionCallExpression && ((BoundFunctionCallExpression)parameterArray).Arguments.Count == 0) ? new Expression[0]
                : null;
            if (parameterExpressions == null)
                return null;

            var parameterVariables = new Dictionary<Expression, Expression>();
            var parameters = new List<TypedVariable>();
            foreach (var parameterExpression in parameterExpressions)
            {
                var reference = parameterExpression as BoundVariableReferenceExpression;
                if (reference == null || !(reference.Variable is TypedVariable))
                    return null;
                parameterVariables[reference] = reference;
                parameters.Add((TypedVariable)reference.Variable);
            }

            var body = LinqConverter.TryRaiseLinqExpression(new LinqConversionContext(parameterVariables), arguments[0]);
            return body == null ? null : new LambdaExpression(body, parameters.ToArray());
        }

        /// <summary>
        /// A delegate's construction from a function pointer (ldftn) keeps the method first and
        /// the target object second; other constructions keep their arguments.
        /// </summary>
        private static void NewObject(MsilDecompilationContext context, ConstructorInfo constructor)
        {
            var arguments = PopArguments(context, constructor);
            var declaringType = constructor.DeclaringType;
            if (declaringType.BaseType != null && declaringType.BaseType.FullName == "System.MulticastDelegate" && arguments.Length == 2 && arguments[1] is MethodReferenceExpression)
                arguments = new[] { arguments[1], arguments[0] };

            context.Stack.PushStackEntry(new BoundConstructorExpression(constructor, arguments), declaringType);
        }

        /// <summary>
        /// ldtoken: a type as typeof; a method as its runtime handle, or, when read from metadata
        /// without one, as the method itself; a field as a reference to it.
        /// </summary>
        private static void PushToken(MsilDecompilationContext context, object token)
        {
            var type = token as Type;
            var method = token as MethodBase;
            var field = token as FieldInfo;
            if (type != null)
                context.Stack.PushStackEntry(new TypeReferenceExpression(type), SystemTypes.RuntimeTypeHandle);
            else if (method != null)
                context.Stack.PushStackEntry(method is IMirrorMethodBase ? (Expression)new ConstantExpression<MethodBase>(method) : new ConstantExpression<RuntimeMethodHandle>(method.MethodHandle), SystemTypes.RuntimeMethodHandle);
            else if (field != null)
                context.Stack.PushStackEntry(new FieldReferenceExpression(null, field), SystemTypes.RuntimeFieldHandle);
            else
                throw new NotSupportedException(String.Format(Messages.UnsupportedInstructionMessage, context.CurrentInstruction.OpCode.Name, context.CurrentInstruction.Offset));
        }

        /// <summary>
        /// conv.*: a cast where source code needs one; none where the IL only widens or
        /// normalizes a value that C# converts implicitly. A widening of anything but a constant
        /// keeps its cast unless it promotes to int, since C# would convert only after an
        /// operation that the IL does in the wider type.
        /// </summary>
        private static void Convert(MsilDecompilationContext context, string name)
        {
            var kind = name.Replace("conv.ovf.", "").Replace("conv.", "").Replace(".un", "");
            Type target;
            switch (kind)
            {
                case "i1": target = SystemTypes.SByte; break;
                case "u1": target = SystemTypes.Byte; break;
                case "i2": target = SystemTypes.Int16; break;
                case "u2": target = SystemTypes.UInt16; break;
                case "i4": target = SystemTypes.Int32; break;
                case "u4": target = SystemTypes.UInt32; break;
                case "i8": target = SystemTypes.Int64; break;
                case "u8": target = SystemTypes.UInt64; break;
                case "i": target = SystemTypes.IntPtr; break;
                case "u": target = SystemTypes.UIntPtr; break;
                case "r4": target = SystemTypes.Single; break;
                default: target = SystemTypes.Double; break;
            }

            var entry = PopEntry(context);
            var source = Array.IndexOf(ImplicitlyWidened, entry.ExpressionType.FullName);
            var implicitConversion = entry.ExpressionType.FullName == target.FullName
                || (source >= 0 && Array.IndexOf(ImplicitlyWidened, target.FullName) > source && (target.FullName == "System.Int32" || entry.Expression is ConstantExpression))
                || target == SystemTypes.IntPtr || target == SystemTypes.UIntPtr;
            context.Stack.PushStackEntry(implicitConversion ? entry.Expression : new CastExpression(entry.Expression, target, false), target);
        }

        /// <summary>
        /// Types that C# converts implicitly to each type later in the list (the int-sized ones
        /// by promotion).
        /// </summary>
        private static readonly string[] ImplicitlyWidened = { "System.Boolean", "System.SByte", "System.Byte", "System.Int16", "System.UInt16", "System.Char", "System.Int32", "System.Int64", "System.Single", "System.Double" };
    }
}
