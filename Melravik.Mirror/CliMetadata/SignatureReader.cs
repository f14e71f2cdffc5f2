/*
 * Turns the bytes of a signature blob into Signature and TypeSpec objects by recursive descent
 * over one shared BitReader, whose position advances with every read. ReadSignature picks a reader
 * from the column kind, and for MemberRef and StandAloneSig also from a peeked first byte. Each
 * reader checks its calling-convention byte, reads counts in compressed form and builds its
 * elements with ReadParam, which takes modifiers, PINNED and BYREF before calling ReadType.
 * ReadType recurses into nested types, and for FNPTR back into ReadMethodSignature. A byte that
 * fits no expected form raises MalformedSignatureException at that byte's offset.
 */
using System;
using System.Collections.Generic;
using Melravik.Mirror.CliMetadata.Signatures;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Parses signature blobs (ECMA-335 II.23.2) into <see cref="Signature"/> objects.
    /// </summary>
    internal static class SignatureReader
    {
        /// <summary>
        /// These are the calling-convention bytes that open field, local-variable, property and
        /// method-instantiation blobs; each reader compares its first byte against its own value.
        /// </summary>
        private const byte FieldCallingConvention = 0x06;
        private const byte LocalSigCallingConvention = 0x07;
        private const byte PropertyCallingConvention = 0x08;
        private const byte GenericInstCallingConvention = 0x0A;

        /// <summary>
        /// Reads a blob as the kind of signature its column holds. MemberRef blobs are field
        /// signatures when they start with 0x06, StandAloneSig blobs are locals when they start
        /// with 0x07; the others of those two columns are method signatures.
        /// </summary>
        public static Signature ReadSignature(SignatureKind kind, byte[] data)
        {
            // This is checked before the BitReader is built, so a null blob fails as an argument
            // error.
            if (data == null) throw new ArgumentNullException("data");
            var reader = new BitReader(data);
            switch (kind)
            {
                case SignatureKind.MethodDef:
                    return ReadMethodSignature(reader, new MethodDefSignature());
                case SignatureKind.MemberRef:
                    // The byte is only peeked, so the chosen reader still consumes it as its
                    // calling convention.
                    return reader.PeekByte() == FieldCallingConvention ? (Signature)ReadFieldSignature(reader) : ReadMethodSignature(reader, new MethodRefSignature());
                case SignatureKind.Field:
                    return ReadFieldSignature(reader);
                case SignatureKind.Property:
                    return ReadPropertySignature(reader);
                case SignatureKind.StandAloneSig:
                    // Any first byte other than 0x07 is read as the flags of a method signature.
                    return reader.PeekByte() == LocalSigCallingConvention ? (Signature)ReadLocalVariables(reader) : ReadMethodSignature(reader, new MethodRefSignature());
                case SignatureKind.TypeSpec:
                    // A TypeSpec blob has no calling-convention byte; it is one Type from the
                    // first byte on.
                    return new TypeSpecSignature(ReadType(reader));
                case SignatureKind.MethodSpec:
                    return ReadMethodSpec(reader);
                default:
                    throw new ArgumentOutOfRangeException("kind", kind, null);
            }
        }

        /// <summary>
        /// Reads a LocalVarSig blob (II.23.2.6).
        /// </summary>
        public static LocalVariableSignature ReadLocalVariablesSignature(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            return ReadLocalVariables(new BitReader(data));
        }

        /// <summary>
        /// Reads a MethodDefSig or MethodRefSig (II.23.2.1-2): calling convention, generic
        /// parameter count, parameter count, return type and parameters; a SENTINEL marks where
        /// the variable arguments of a vararg call start.
        /// </summary>
        private static TSignature ReadMethodSignature<TSignature>(BitReader reader, TSignature signature)
            where TSignature : MethodDefSignature
        {
            // The whole first byte is kept as flags. A generic parameter count follows only when
            // the Generic flag is set, so this test must come before the parameter count is read.
            signature.flags = (SignatureFlags)reader.ReadByte();
            if (signature.flags.HasFlag(SignatureFlags.Generic))
                signature.genericParameterCount = reader.ReadCompressedUInt32();
            int count = reader.ReadCompressedUInt32();
            // The blob stores the return type before the parameters, and the count above covers
            // the parameters only.
            signature.returnType = ReadParam(reader, new ReturnType());
            signature.parameters = new Param[count];
            for (int i = 0; i < count; i++)
            {
                // A SENTINEL is not counted as a parameter. It is consumed and records the index
                // of the parameter after it. For count 3 and the bytes RET P0 SENTINEL P1 P2,
                // varArgStartIndex becomes 1.
                if (reader.PeekByte() == (byte)SignatureElementType.Sentinel)
                {
                    reader.ReadByte();
                    signature.varArgStartIndex = i;
                }
                signature.parameters[i] = ReadParam(reader, new Param());
            }
            return signature;
        }

        private static FieldSignature ReadFieldSignature(BitReader reader)
        {
            // Position - 1 is the offset of the byte just read, so the exception points at the bad
            // calling convention.
            if (reader.ReadByte() != FieldCallingConvention)
                throw new MalformedSignatureException(reader.Data, reader.Position - 1);
            return new FieldSignature(ReadParam(reader, new Param()));
        }

        private static PropertySignature ReadPropertySignature(BitReader reader)
        {
            byte callingConvention = reader.ReadByte();
            // Only the low four bits name the kind, so 0x08 and 0x28 both pass while 0x06 fails.
            // The upper bits are flags, and HasThis is tested below.
            if ((callingConvention & 0x0F) != PropertyCallingConvention)
                throw new MalformedSignatureException(reader.Data, reader.Position - 1);
            // The index-parameter count comes before the property type, and it sizes the
            // parameters read after that type.
            int count = reader.ReadCompressedUInt32();
            Param type = ReadParam(reader, new Param());
            var parameters = new Param[count];
            for (int i = 0; i < count; i++)
                parameters[i] = ReadParam(reader, new Param());
            return new PropertySignature((callingConvention & (byte)SignatureFlags.HasThis) != 0, type, parameters);
        }

        /// <summary>
        /// Each local is a run of custom modifiers and PINNED constraints, then an optional BYREF
        /// and the type (or TYPEDBYREF).
        /// </summary>
        private static LocalVariableSignature ReadLocalVariables(BitReader reader)
        {
            if (reader.ReadByte() != LocalSigCallingConvention)
                throw new MalformedSignatureException(reader.Data, reader.Position - 1);
            var variables = new VariableSignature[reader.ReadCompressedUInt32()];
            for (int i = 0; i < variables.Length; i++)
                variables[i] = ReadParam(reader, new VariableSignature());
            return new LocalVariableSignature(variables);
        }

        private static MethodSpec ReadMethodSpec(BitReader reader)
        {
            // Each type argument is read with ReadType alone, so it has no BYREF or Param wrapper.
            if (reader.ReadByte() != GenericInstCallingConvention)
                throw new MalformedSignatureException(reader.Data, reader.Position - 1);
            var arguments = new TypeSpec[reader.ReadCompressedUInt32()];
            for (int i = 0; i < arguments.Length; i++)
                arguments[i] = ReadType(reader);
            return new MethodSpec(arguments);
        }

        /// <summary>
        /// Reads custom modifiers, BYREF and the type of a parameter, return type, field or local;
        /// a PINNED among the modifiers of a local is taken as well.
        /// </summary>
        private static TParam ReadParam<TParam>(BitReader reader, TParam param)
            where TParam : Param
        {
            ReadCustomModifiers(reader, param);
            var variable = param as VariableSignature;
            // Only locals reach this loop. PINNED may sit among the modifiers, so after each
            // PINNED another modifier pass runs, and its tokens are added to those already read.
            while (variable != null && reader.PeekByte() == (byte)SignatureElementType.Pinned)
            {
                reader.ReadByte();
                variable.constraints |= ConstraintFlags.Pinned;
                ReadCustomModifiers(reader, param);
            }
            // At most one BYREF is taken here. A second one would reach ReadType, which has no
            // case for it and throws.
            if (reader.PeekByte() == (byte)SignatureElementType.ByRef)
            {
                reader.ReadByte();
                param.isByRef = true;
            }
            param.type = ReadType(reader);
            return param;
        }

        /// <summary>
        /// Reads CMOD_REQD and CMOD_OPT entries into the container's token lists.
        /// </summary>
        private static void ReadCustomModifiers(BitReader reader, ICustomModifierContainer container)
        {
            // The lists stay null until a modifier is seen, so a param without modifiers is left
            // untouched. The first token of each kind copies the container's current array, so a
            // later call, such as after PINNED, appends to it instead of replacing it.
            List<int> required = null, optional = null;
            while (reader.PeekByte() == (byte)SignatureElementType.CModReqd || reader.PeekByte() == (byte)SignatureElementType.CModOpt)
            {
                // The marker byte is consumed, then its token. Required and optional tokens go to
                // separate lists, each in blob order.
                bool isRequired = reader.ReadByte() == (byte)SignatureElementType.CModReqd;
                int token = reader.ReadTypeDefOrRefOrSpecToken();
                if (isRequired)
                    (required = required ?? new List<int>(container.RequiredModifierTokens ?? new int[0])).Add(token);
                else
                    (optional = optional ?? new List<int>(container.OptionalModifierTokens ?? new int[0])).Add(token);
            }
            if (required != null) container.RequiredModifierTokens = required.ToArray();
            if (optional != null) container.OptionalModifierTokens = optional.ToArray();
        }

        /// <summary>
        /// Reads a Type (II.23.2.12). Custom modifiers inside a type (after PTR or SZARRAY, or on
        /// a generic argument) are read past; the type they modify is kept.
        /// </summary>
        public static TypeSpec ReadType(BitReader reader)
        {
            // The first byte chooses the case. Nested types are read by recursion, so the reader
            // ends just past the whole type.
            var elementType = (SignatureElementType)reader.ReadByte();
            switch (elementType)
            {
                case SignatureElementType.Void:
                case SignatureElementType.Boolean:
                case SignatureElementType.Char:
                case SignatureElementType.SByte:
                case SignatureElementType.Byte:
                case SignatureElementType.Int16:
                case SignatureElementType.UInt16:
                case SignatureElementType.Int32:
                case SignatureElementType.UInt32:
                case SignatureElementType.Int64:
                case SignatureElementType.UInt64:
                case SignatureElementType.Single:
                case SignatureElementType.Double:
                case SignatureElementType.String:
                case SignatureElementType.TypedByRef:
                case SignatureElementType.IntPtr:
                case SignatureElementType.UIntPtr:
                case SignatureElementType.Object:
                    return new PrimitiveTypeSpec(elementType);
                case SignatureElementType.Class:
                case SignatureElementType.ValueType:
                    // CLASS and VALUETYPE share one form, a token; the bool records which marker
                    // was written.
                    return new TypeDefOrRefTypeSpec(reader.ReadTypeDefOrRefOrSpecToken(), elementType == SignatureElementType.ValueType);
                case SignatureElementType.Ptr:
                    return new PointerTypeSpec(ReadType(reader));
                case SignatureElementType.SzArray:
                    return new SzArrayTypeSpec(ReadType(reader));
                case SignatureElementType.Array:
                    {
                        // ARRAY is followed by the element type, the rank, a counted list of sizes
                        // and a counted list of lower bounds. For int[,] with no shape data the
                        // bytes are 0x14 0x08 0x02 0x00 0x00: element Int32, rank 2, zero sizes
                        // and zero bounds. Neither count is compared with the rank.
                        TypeSpec arrayElementType = ReadType(reader);
                        int rank = reader.ReadCompressedUInt32();
                        var sizes = new int[reader.ReadCompressedUInt32()];
                        for (int i = 0; i < sizes.Length; i++)
                            sizes[i] = reader.ReadCompressedUInt32();
                        var lowerBounds = new int[reader.ReadCompressedUInt32()];
                        for (int i = 0; i < lowerBounds.Length; i++)
                            lowerBounds[i] = reader.ReadCompressedInt32();
                        return new ArrayTypeSpec(arrayElementType, rank, sizes, lowerBounds);
                    }
                case SignatureElementType.GenericInst:
                    {
                        // The generic type is itself a full Type, normally CLASS or VALUETYPE with
                        // a token. The argument count and the arguments follow it.
                        TypeSpec genericType = ReadType(reader);
                        var arguments = new TypeSpec[reader.ReadCompressedUInt32()];
                        for (int i = 0; i < arguments.Length; i++)
                            arguments[i] = ReadType(reader);
                        return new GenericInstTypeSpec(genericType, arguments);
                    }
                case SignatureElementType.Var:
                    // VAR indexes the type's generic parameters and MVAR the method's. Only the
                    // number is kept, so resolving it needs a generic context.
                    return new GenericTypeParamTypeSpec(reader.ReadCompressedUInt32());
                case SignatureElementType.MVar:
                    return new GenericMethodParamTypeSpec(reader.ReadCompressedUInt32());
                case SignatureElementType.FnPtr:
                    // FNPTR is followed by a complete method signature with its own
                    // calling-convention byte, so the method reader is reused, SENTINEL handling
                    // included.
                    return new FnPtrTypeSpec(ReadMethodSignature(reader, new MethodRefSignature()));
                case SignatureElementType.CModReqd:
                case SignatureElementType.CModOpt:
                    // Recursion skips any number of modifiers in a row.
                    reader.ReadTypeDefOrRefOrSpecToken();
                    return ReadType(reader);
                default:
                    // END, BYREF, SENTINEL, PINNED and codes outside the enum all land here, since
                    // none of them can start a Type.
                    throw new MalformedSignatureException(reader.Data, reader.Position - 1);
            }
        }
    }
}
