using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// This part scans a method for what it depends on, without decompiling it.
    /// </summary>
    internal static partial class MsilDecompiler
    {
        /// <summary>
        /// At offset 0: the return type, the parameter and local types and the method this one
        /// overrides. Then, at their offsets: the catch types, and per instruction the method
        /// called, constructed (with its type) or pointed to, the field read, written or whose
        /// address is taken, the string, the type operand, and the type of the value thrown, which
        /// a small stack of value types follows.
        /// </summary>
        public static IEnumerable<MsilDependency> GetDependenciesOf(MethodBase method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            var dependencies = new List<MsilDependency>();
            var methodInfo = method as MethodInfo;
            if (methodInfo != null)
            {
                // A void result adds no dependency; the test goes by full name, not by type
                // identity.
                if (methodInfo.ReturnType.FullName != "System.Void")
                    dependencies.Add(MsilTypeDependency.FromType(methodInfo.ReturnType, MsilTypeUsage.ReturnValue, 0));
                var baseMethod = methodInfo.GetBaseDefinition();
                // GetBaseDefinition gives the method itself when it overrides nothing, so
                // Overrides is recorded only for a differing base.
                if (baseMethod != null && !MemberEqualityComparer.Equal(baseMethod, methodInfo))
                    dependencies.Add(MsilMethodDependency.FromMethod(baseMethod, MsilMethodUsage.Overrides, 0));
            }
            var parameters = method.GetParameters();
            foreach (var parameter in parameters)
                dependencies.Add(MsilTypeDependency.FromType(parameter.ParameterType, MsilTypeUsage.ParameterDeclaration, 0));

            var body = method.GetMethodBody();
            // Abstract and extern methods end here with signature dependencies alone.
            if (body == null)
                return dependencies;
            foreach (var local in body.LocalVariables)
                dependencies.Add(MsilTypeDependency.FromType(local.LocalType, MsilTypeUsage.LocalDeclaration, 0));
            foreach (var clause in body.ExceptionHandlingClauses)
            {
                // Only a typed catch clause has a CatchType; filter, finally and fault clauses are
                // skipped.
                if (clause.Flags == ExceptionHandlingClauseOptions.Clause)
                    dependencies.Add(MsilTypeDependency.FromType(clause.CatchType, MsilTypeUsage.Caught, clause.HandlerOffset));
            }

            // The types of the values on the evaluation stack, null where not followed.
            var stack = new Stack<TypeStackEntry>();
            foreach (var instruction in GetMsilInstructions(method))
            {
                var opCode = instruction.OpCode;
                var name = opCode.Name;
                var operand = instruction.Operand;
                var offset = instruction.Offset;
                Type pushedType = null;
                TypeStackEntry pushed = null;

                switch (opCode.OperandType)
                {
                    case OperandType.InlineMethod:
                        var callee = operand as MethodBase;
                        // An operand that did not resolve to a method adds nothing and leaves
                        // pushedType null.
                        if (callee == null)
                            break;
                        // ldftn and ldvirtftn only take a method's pointer, so they count as
                        // references; the other method operands count as invocations.
                        dependencies.Add(MsilMethodDependency.FromMethod(callee, opCode == OpCodes.Ldftn || opCode == OpCodes.Ldvirtftn ? MsilMethodUsage.Reference : MsilMethodUsage.Invoke, offset));
                        if (opCode == OpCodes.Newobj)
                        {
                            dependencies.Add(MsilTypeDependency.FromType(callee.DeclaringType, MsilTypeUsage.Instantiation, offset));
                            // The new object is what newobj leaves, e.g. newobj
                            // ArgumentException::.ctor(string) followed by throw records
                            // ArgumentException as thrown.
                            pushedType = callee.DeclaringType;
                        }
                        else if (callee is MethodInfo)
                        {
                            // A void return type is dropped further down, so a void call pushes no
                            // typed entry; a constructor reached by call pushes nothing.
                            pushedType = ((MethodInfo)callee).ReturnType;
                        }
                        break;
                    case OperandType.InlineField:
                        var field = operand as FieldInfo;
                        if (field == null)
                            break;
                        // Examples: ldsflda ends in "flda" and gives Address, stsfld starts with
                        // "st" and gives Store, ldfld gives Load.
                        dependencies.Add(MsilFieldDependency.FromField(field, name.EndsWith("flda", StringComparison.Ordinal) ? MsilVariableReferenceType.Address : name.StartsWith("st", StringComparison.Ordinal) ? MsilVariableReferenceType.Store : MsilVariableReferenceType.Load, offset));
                        // ldflda and ldsflda push an address, whose type is not followed.
                        if (name == "ldfld" || name == "ldsfld")
                            pushedType = field.FieldType;
                        break;
                    case OperandType.InlineString:
                        if (operand is string)
                            dependencies.Add(new MsilStringDependency(method.Module, (string)operand, offset));
                        break;
                    case OperandType.InlineType:
                        var type = operand as Type;
                        var isCast = name == "castclass" || name == "isinst" || name == "unbox.any";
                        if (type == null)
                        {
                            // A type the module cannot resolve stays known by its reference.
                            if (isCast && operand is int)
                                pushed = new TypeStackTypeRefEntry(ModuleMemberReference.FromModuleToken(method.Module, (int)operand));
                            break;
                        }
                        // isinst is a TypeCheck; castclass, unbox and unbox.any are Casts; any
                        // other type operand, such as box or newarr, is a plain Reference.
                        dependencies.Add(MsilTypeDependency.FromType(type, name == "isinst" ? MsilTypeUsage.TypeCheck : name.StartsWith("unbox", StringComparison.Ordinal) || name == "castclass" ? MsilTypeUsage.Cast : MsilTypeUsage.Reference, offset));
                        if (isCast)
                            pushedType = type;
                        break;
                    case OperandType.InlineTok:
                        // A field token counts as a load of the field.
                        if (operand is Type)
                            dependencies.Add(MsilTypeDependency.FromType((Type)operand, MsilTypeUsage.TokenLoad, offset));
                        else if (operand is MethodBase)
                            dependencies.Add(MsilMethodDependency.FromMethod((MethodBase)operand, MsilMethodUsage.Reference, offset));
                        else if (operand is FieldInfo)
                            dependencies.Add(MsilFieldDependency.FromField((FieldInfo)operand, MsilVariableReferenceType.Load, offset));
                        break;
                }

                // Addresses (ldarga) are not followed. Example: in an instance method, ldarg.0
                // gives the declaring type and ldarg.2 gives parameters[1]; in a static method,
                // ldarg.2 gives parameters[2].
                if (name.StartsWith("ldarg", StringComparison.Ordinal) && !name.StartsWith("ldarga", StringComparison.Ordinal))
                {
                    var index = VariableIndex(instruction);
                    pushedType = method.IsStatic ? parameters[index].ParameterType : index == 0 ? method.DeclaringType : parameters[index - 1].ParameterType;
                }
                else if (name.StartsWith("ldloc", StringComparison.Ordinal) && !name.StartsWith("ldloca", StringComparison.Ordinal))
                {
                    pushedType = body.LocalVariables[VariableIndex(instruction)].LocalType;
                }
                else if (opCode == OpCodes.Dup)
                {
                    // dup pops one value and pushes two (Pop1, Push1_push1), so both copies carry
                    // the top entry; on an empty stack they are null.
                    pushed = stack.Count > 0 ? stack.Peek() : null;
                }
                else if (opCode == OpCodes.Throw && stack.Count > 0 && stack.Peek() != null)
                {
                    // The entry's TypeRef supplies the module and token of the thrown type; a null
                    // top entry records nothing.
                    var thrown = stack.Peek().TypeRef;
                    dependencies.Add(new MsilTypeDependency(thrown.Module, thrown.Token, MsilTypeUsage.Thrown, offset));
                }
                // When nothing set a type, the pushed entries are null, so the depth stays right
                // while the type is unknown.
                if (pushedType != null && pushedType.FullName != "System.Void")
                    pushed = new TypeStackTypeEntry(pushedType);

                var popCount = GetPopCount(instruction);
                // When the pop count cannot be told, the depth below is unknown, so every entry is
                // dropped rather than guessed at.
                if (popCount < 0)
                    stack.Clear();
                // Pops stop at an empty stack, since after a clear the tracked stack can be
                // shorter than the real one.
                for (var i = 0; i < popCount && stack.Count > 0; i++)
                    stack.Pop();
                for (var i = GetPushCount(instruction); i > 0; i--)
                    stack.Push(pushed);

                // The code after an unconditional transfer is reached by branches only, which
                // leave there the stack they had before the values of this path were pushed.
                if (opCode.FlowControl == FlowControl.Branch || opCode.FlowControl == FlowControl.Return || opCode.FlowControl == FlowControl.Throw)
                    stack.Clear();
            }
            return dependencies;
        }

        /// <summary>
        /// The number of values the instruction takes from the stack; -1 when it cannot be told
        /// (ret, calli, a call whose method does not resolve).
        /// </summary>
        private static int GetPopCount(Instruction instruction)
        {
            switch (instruction.OpCode.StackBehaviourPop)
            {
                case StackBehaviour.Pop0:
                    return 0;
                case StackBehaviour.Pop1: case StackBehaviour.Popi: case StackBehaviour.Popref:
                    return 1;
                case StackBehaviour.Popi_popi_popi: case StackBehaviour.Popref_popi_popi: case StackBehaviour.Popref_popi_popi8: case StackBehaviour.Popref_popi_popr4:
                case StackBehaviour.Popref_popi_popr8: case StackBehaviour.Popref_popi_popref: case StackBehaviour.Popref_popi_pop1:
                    return 3;
                // Example: callvirt of an instance method with two parameters pops 3; a static
                // call pops 2; newobj of a one-parameter constructor pops 1, because the object
                // does not exist yet.
                case StackBehaviour.Varpop:
                    var callee = instruction.Operand as MethodBase;
                    // ret and calli, whose operand is not a MethodBase, end up here.
                    if (callee == null || instruction.OpCode == OpCodes.Ret)
                        return -1;
                    return callee.GetParameters().Length + (callee.IsStatic || instruction.OpCode == OpCodes.Newobj ? 0 : 1);
                default:
                    // The remaining pop behaviours count as two values, e.g. Pop1_pop1 for add and
                    // Popref_popi for ldelem.ref.
                    return 2;
            }
        }

        private static int GetPushCount(Instruction instruction)
        {
            switch (instruction.OpCode.StackBehaviourPush)
            {
                case StackBehaviour.Push0:
                    return 0;
                // This is how dup pushes its copy and the original.
                case StackBehaviour.Push1_push1:
                    return 2;
                case StackBehaviour.Varpush:
                    var callee = instruction.Operand as MethodInfo;
                    // Constructors, void methods and calli push no value here.
                    return callee != null && callee.ReturnType.FullName != "System.Void" ? 1 : 0;
                default:
                    // Every other push behaviour, such as Push1, Pushi or Pushref, counts as one
                    // value.
                    return 1;
            }
        }
    }
}
