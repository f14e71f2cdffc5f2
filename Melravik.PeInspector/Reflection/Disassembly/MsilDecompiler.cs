using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// Reads and decompiles the MSIL of methods. This part decodes a method body into its
    /// instructions (ECMA-335 Partition III).
    /// </summary>
    internal static partial class MsilDecompiler
    {
        /// <summary>
        /// The opcodes of one byte, by value; 0xFE introduces the two-byte opcodes.
        /// </summary>
        private static readonly OpCode[] OneByteOpCodes = CreateOpCodeTable(1);

        /// <summary>
        /// The opcodes 0xFE xx, by their second byte.
        /// </summary>
        private static readonly OpCode[] TwoByteOpCodes = CreateOpCodeTable(2);

        private static OpCode[] CreateOpCodeTable(int size)
        {
            var table = new OpCode[0x100];
            foreach (var field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var opCode = (OpCode)field.GetValue(null);
                if (opCode.Size == size)
                    table[opCode.Value & 0xFF] = opCode;
            }
            return table;
        }

        /// <summary>
        /// False for methods without IL: abstract, extern, internal-call, runtime-implemented and
        /// interface methods.
        /// </summary>
        public static bool HasMethodBody(MethodBase method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            return method.GetMethodBody() != null;
        }

        /// <summary>
        /// Decodes the method's IL into a list of instructions in offset order. Tokens are resolved
        /// through the method's module with the generic arguments of its declaring type and its
        /// own; a token that does not resolve stays an int. An unknown opcode throws
        /// <see cref="BadImageFormatException"/>. The method must have a body.
        /// </summary>
        public static IEnumerable<Instruction> GetMsilInstructions(MethodBase method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            var il = method.GetMethodBody().GetILAsByteArray();
            var module = method.Module;
            var typeArguments = method.DeclaringType != null && method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
            var methodArguments = method.IsGenericMethod ? method.GetGenericArguments() : null;

            // A List, not an iterator: the decompilation context reads its enumerator's Current
            // past the end, which gives null for a List.
            var instructions = new List<Instruction>();
            var position = 0;
            while (position < il.Length)
            {
                var offset = position;
                var code = il[position++];
                var opCode = code == 0xFE ? TwoByteOpCodes[il[position++]] : OneByteOpCodes[code];
                if (opCode.Size == 0)
                    throw new BadImageFormatException(String.Format("Unknown MSIL opcode at offset {0:X4}.", offset));

                object operand = null;
                switch (opCode.OperandType)
                {
                    case OperandType.ShortInlineBrTarget:
                        position += 1;
                        operand = new MsilBranchTarget(position + (sbyte)il[position - 1]);
                        break;
                    case OperandType.InlineBrTarget:
                        position += 4;
                        operand = new MsilBranchTarget(position + BitConverter.ToInt32(il, position - 4));
                        break;
                    case OperandType.InlineSwitch:
                        // The targets are relative to the end of the whole instruction, past the
                        // count and all the offsets.
                        var count = BitConverter.ToInt32(il, position);
                        var nextOffset = position + 4 + 4 * count;
                        var targets = new MsilBranchTarget[count];
                        for (var i = 0; i < count; i++)
                            targets[i] = new MsilBranchTarget(nextOffset + BitConverter.ToInt32(il, position + 4 + 4 * i));
                        position = nextOffset;
                        operand = targets;
                        break;
                    case OperandType.ShortInlineVar:
                        operand = il[position];
                        position += 1;
                        break;
                    case OperandType.InlineVar:
                        operand = (int)BitConverter.ToUInt16(il, position);
                        position += 2;
                        break;
                    case OperandType.ShortInlineI:
                        operand = (sbyte)il[position];
                        position += 1;
                        break;
                    case OperandType.InlineI:
                        operand = BitConverter.ToInt32(il, position);
                        position += 4;
                        break;
                    case OperandType.InlineI8:
                        operand = BitConverter.ToInt64(il, position);
                        position += 8;
                        break;
                    case OperandType.ShortInlineR:
                        operand = BitConverter.ToSingle(il, position);
                        position += 4;
                        break;
                    case OperandType.InlineR:
                        operand = BitConverter.ToDouble(il, position);
                        position += 8;
                        break;
                    case OperandType.InlineString:
                    case OperandType.InlineType:
                    case OperandType.InlineMethod:
                    case OperandType.InlineField:
                    case OperandType.InlineTok:
                    case OperandType.InlineSig:
                        operand = ResolveToken(module, opCode.OperandType, BitConverter.ToInt32(il, position), typeArguments, methodArguments);
                        position += 4;
                        break;
                }
                instructions.Add(new Instruction(offset, position, opCode, operand));
            }
            return instructions;
        }

        /// <summary>
        /// The string, type, method, field, member or signature a token names, or the token itself
        /// when the module cannot resolve it (a missing referenced assembly, a bad token).
        /// </summary>
        private static object ResolveToken(Module module, OperandType operandType, int token, Type[] typeArguments, Type[] methodArguments)
        {
            try
            {
                switch (operandType)
                {
                    case OperandType.InlineString:
                        return module.ResolveString(token);
                    case OperandType.InlineType:
                        return module.ResolveType(token, typeArguments, methodArguments);
                    case OperandType.InlineMethod:
                        return module.ResolveMethod(token, typeArguments, methodArguments);
                    case OperandType.InlineField:
                        return module.ResolveField(token, typeArguments, methodArguments);
                    case OperandType.InlineTok:
                        return module.ResolveMember(token, typeArguments, methodArguments);
                    default:
                        return module.ResolveSignature(token);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is TypeLoadException || e is MemberAccessException || e is IOException || e is BadImageFormatException || e is NotSupportedException)
            {
                return token;
            }
        }
    }
}
