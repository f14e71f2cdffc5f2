/*
 * Writes reflection members as ILAsm-style text into the inherited code writer, tagging each piece
 * with a CodeTextType and passing referenced members alongside their text. WriteMemberDeclaration
 * sends a member to the writer for its kind. WriteTypeDeclaration writes a .class header, then
 * calls WriteMemberDeclaration for each member the type declares, so nested types land inside
 * their enclosing block. A method goes through the header, calling-convention and parameter
 * writers, then, when it has a body, a block with locals, .maxstack, any .override and one line
 * per instruction. Every type name passes through WriteTypeReference; each Indent here is matched
 * by an Outdent, and each OpenBlock by a CloseBlock, in the same method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection.Disassembly;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Writer, OpenBlock, CloseBlock, WriteText and the keyword helpers used throughout come from
    /// BracedCodeDocumentBuilder; this class adds only the ILAsm-shaped layout on top of them.
    /// </summary>
    internal class MsilDocumentBuilder : BracedCodeDocumentBuilder
    {
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Because")]
        static MsilDocumentBuilder()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "My tools aren't understanding argument inheritance.")]
        public MsilDocumentBuilder(ICodeWriter writer, MemberInfo memberContext, Func<MethodBase, MethodDecompilation> disassemblerDelegate)
            : base(writer, memberContext, disassemblerDelegate)
        {
        }

        public void WriteAttributes(IList<CustomAttributeData> customAttributes)
        {
            if (customAttributes == null)
                return;
        }

        /// <summary>
        /// Entry point for one member of any kind. A null member throws; a member that is none of
        /// the five tested kinds falls through every branch and writes nothing.
        /// </summary>
        public void WriteMemberDeclaration(MemberInfo member)
        {
            if (member == null)
                throw new ArgumentNullException("member");

            // MethodBase covers both ordinary methods and constructors, so either one gets a
            // .method declaration; WriteMethodHeader tells them apart by return type.
            var method = member as MethodBase;
            if (method != null)
            {
                WriteMethodDeclaration(method);
                return;
            }

            var field = member as FieldInfo;
            if (field != null)
            {
                WriteFieldDeclaration(field);
                return;
            }

            var prop = member as PropertyInfo;
            if (prop != null)
            {
                WritePropertyDeclaration(prop);
                return;
            }

            var eventInfo = member as EventInfo;
            if (eventInfo != null)
            {
                WriteEventDeclaration(eventInfo);
                return;
            }

            // Nested types arrive here from the member loop in WriteTypeDeclaration, so each one
            // writes a complete .class declaration with its own block inside the outer type's
            // block.
            var nestedType = member as Type;
            if (nestedType != null)
            {
                WriteTypeDeclaration(nestedType);
                return;
            }
        }

        /// <summary>
        /// Writes an operand-style reference "Type::Name". The declaring type goes through
        /// WriteTypeReference and so gets its prefix: a method Run on class Ns.Job gives "class
        /// Ns.Job::Run". A member with no declaring type is written by its bare name.
        /// </summary>
        void WriteMemberReference(MemberInfo member)
        {
            if (member.DeclaringType != null)
            {
                WriteTypeReference(member.DeclaringType);
                WriteText("::");
            }
            this.Writer.WriteMemberReference(member, member.Name);
        }

        /// <summary>
        /// Puts the assembly's simple name in brackets, e.g. an assembly named Lib gives "[Lib]";
        /// the text is linked to the assembly object itself.
        /// </summary>
        void WriteAssemblyReference(Assembly assembly)
        {
            WriteText("[");
            this.Writer.WriteMemberReference(assembly, assembly.GetName().Name);
            WriteText("]");
        }

        /// <summary>
        /// Writes generic parameter declarations, not references: the caller passes the parameters
        /// of a type definition or a generic method, and each goes through WriteGenericParam, e.g.
        /// "&lt;+T, class .ctor U&gt;".
        /// </summary>
        void WriteGenericParamList(Type[] genericParams)
        {
            this.Writer.WriteText("<", CodeTextType.Operator);
            for (var i = 0; i < genericParams.Length; i++)
            {
                if (i > 0)
                    this.Writer.WriteText(", ", CodeTextType.Operator);
                var genericParam = genericParams[i];
                WriteGenericParam(genericParam);
            }
            this.Writer.WriteText(">", CodeTextType.Operator);
        }

        /// <summary>
        /// Output order is the variance sign, the special-constraint keywords, any type constraints
        /// in parentheses, and finally the parameter's name. For "where T : class, new()" this
        /// gives "class .ctor T".
        /// </summary>
        void WriteGenericParam(Type genericParam)
        {
            if (genericParam == null)
                throw new ArgumentNullException("genericParam");

            var writer = this.Writer;

            // With no attribute flags set, variance and keywords are skipped entirely, and only
            // constraints and the name are written.
            if (genericParam.GenericParameterAttributes != GenericParameterAttributes.None)
            {
                if (genericParam.GenericParameterAttributes.HasFlag(GenericParameterAttributes.Covariant))
                    writer.WriteText("+", CodeTextType.Operator);
                if (genericParam.GenericParameterAttributes.HasFlag(GenericParameterAttributes.Contravariant))
                    writer.WriteText("-", CodeTextType.Operator);
                var attributeKeywords = new List<string>();
                // The reference-type and value-type constraints are exclusive in this chain, so at
                // most one of "class" and "valuetype" is written; ".ctor" is independent of both.
                if (genericParam.GenericParameterAttributes.HasFlag(GenericParameterAttributes.ReferenceTypeConstraint))
                    attributeKeywords.Add("class");
                else if (genericParam.GenericParameterAttributes.HasFlag(GenericParameterAttributes.NotNullableValueTypeConstraint))
                    attributeKeywords.Add("valuetype");
                if (genericParam.GenericParameterAttributes.HasFlag(GenericParameterAttributes.DefaultConstructorConstraint))
                    attributeKeywords.Add(".ctor");
                this.WriteKeywordsWithTrailingSpace(attributeKeywords.ToArray());
            }

            // Constraint types are written as references, so an interface constraint INamed in
            // namespace Ns gives "(Ns.INamed)" and several constraints are separated by ", ".
            var constraints = genericParam.GetGenericParameterConstraints();
            if (constraints.Length > 0)
            {
                writer.WriteText("(", CodeTextType.Operator);
                for (var i = 0; i < constraints.Length; i++)
                {
                    if (i > 0)
                        writer.WriteText(", ", CodeTextType.Operator);
                    var constraint = constraints[i];
                    this.WriteTypeReference(constraint);
                }
                writer.WriteText(")", CodeTextType.Operator);
            }

            // The name is written here because this is a declaration; references to the same
            // parameter elsewhere go through WriteTypeReference and use "!0" or "!!0" instead.
            writer.WriteText(genericParam.Name, CodeTextType.Declarator);
        }

        /// <summary>
        /// Central writer for every type that appears in a signature, operand or header. It tries
        /// keyword types first, then generic parameters, by-refs, pointers, closed generics, arrays
        /// and value types, and finally the plain class form; the first branch that matches decides
        /// the output.
        /// </summary>
        void WriteTypeReference(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            var writer = this.Writer;

            // Built-in types are recognised by identity (full name and assembly), so that a type
            // read through a metadata-only context gets its keyword too.
            var builtInCliName = default(string);
            // The chain stops at the first match, and every comparison is against a fixed system
            // type, so at most one keyword is chosen.
            if (MemberEqualityComparer.Equal(type, SystemTypes.Boolean))
                builtInCliName = "bool";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Char))
                builtInCliName = "char";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Single))
                builtInCliName = "float32";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Double))
                builtInCliName = "float64";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.SByte))
                builtInCliName = "int8";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Int16))
                builtInCliName = "int16";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Int32))
                builtInCliName = "int32";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Int64))
                builtInCliName = "int64";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.IntPtr))
                builtInCliName = "native int";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.UIntPtr))
                builtInCliName = "native unsigned int";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Object))
                builtInCliName = "object";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.TypedReference))
                builtInCliName = "typedref";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Byte))
                builtInCliName = "unsigned int8";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.UInt16))
                builtInCliName = "unsigned int16";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.UInt32))
                builtInCliName = "unsigned int32";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.UInt64))
                builtInCliName = "unsigned int64";
            else if (MemberEqualityComparer.Equal(type, SystemTypes.Void))
                builtInCliName = "void";

            // Returning here also skips the class or valuetype prefix further down, so Object
            // gives just "object" and Int32 just "int32".
            if (builtInCliName != null)
            {
                writer.WriteText(builtInCliName, CodeTextType.Keyword);
                return;
            }

            // Generic parameters are written by position, not name: "!0" for a type's parameter
            // and "!!0" for a method's. A method's parameter has a declaring type as well, so the
            // declaring method is tested first. A parameter with neither a declaring type nor a
            // declaring method writes nothing.
            if (type.IsGenericParameter)
            {
                if (type.DeclaringMethod != null)
                    writer.WriteText("!!" + type.GenericParameterPosition, CodeTextType.Normal); // method generic param
                else if (type.DeclaringType != null)
                    writer.WriteText("!" + type.GenericParameterPosition, CodeTextType.Normal); // type generic param
            }
            else if (type.IsByRef)
            {
                // The element type is written from its plain reference text rather than through
                // WriteTypeReference, so it gets no keyword and no prefix: a by-ref Int32 gives
                // "System.Int32&".
                var elementType = type.GetElementType();
                writer.WriteMemberReference(elementType, GetTypeReferenceText(elementType));
                writer.WriteText("&", CodeTextType.Operator);
            }
            else if (type.IsPointer)
            {
                // Pointers follow the same shape as by-refs, with "*" appended: an Int32 pointer
                // gives "System.Int32*".
                var elementType = type.GetElementType();
                writer.WriteMemberReference(elementType, GetTypeReferenceText(elementType));
                writer.WriteText("*", CodeTextType.Operator);
            }
            else if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                // Only closed constructed types take this branch, value types with "valuetype"
                // before them. The name is the definition's, e.g. "System.Collections.Generic.List`1",
                // and the arguments are written recursively, so nested generic arguments and
                // built-in arguments use the full reference syntax. Open definitions fall through
                // to the plain class form.
                if (type.IsValueType)
                {
                    writer.WriteText("valuetype", CodeTextType.Keyword);
                    writer.WriteText(" ", CodeTextType.Normal);
                }
                writer.WriteMemberReference(type, GetTypeReferenceText(type.GetGenericTypeDefinition()));
                var genericArguments = type.GetGenericArguments();
                writer.WriteText("<", CodeTextType.Operator);
                for (var i = 0; i < genericArguments.Length; i++)
                {
                    if (i > 0)
                        writer.WriteText(", ", CodeTextType.Operator);
                    var genericArgument = genericArguments[i];
                    this.WriteTypeReference(genericArgument);
                }
                writer.WriteText(">", CodeTextType.Operator);
            }
            else if (type.IsArray)
            {
                // Brackets carry one comma fewer than the rank: int[,] has rank 2 and gives
                // "System.Int32[,]", while a one-dimensional array gives "[]" because new
                // String(',', 0) is empty.
                var elementType = type.GetElementType();
                var rank = type.GetArrayRank();
                writer.WriteMemberReference(elementType, GetTypeReferenceText(elementType));
                if (rank == 0) writer.WriteText("[]", CodeTextType.Operator);
                else writer.WriteText("[" + new String(',', rank - 1) + "]", CodeTextType.Operator);
            }
            else if (type.IsValueType)
            {
                // Enums and structs both land here, e.g. a struct Ns.Point gives "valuetype
                // Ns.Point".
                writer.WriteText("valuetype", CodeTextType.Keyword);
                writer.WriteText(" ", CodeTextType.Normal);
                writer.WriteMemberReference(type, GetTypeReferenceText(type));
            }
            else
            {
                // Interfaces are neither value types nor classes, so they reach this branch
                // without a prefix: Ns.IFoo is written as just "Ns.IFoo".
                if (type.IsClass)
                {
                    writer.WriteText("class", CodeTextType.Keyword);
                    writer.WriteText(" ", CodeTextType.Normal);
                }
                writer.WriteMemberReference(type, GetTypeReferenceText(type));
            }
        }

        /// <summary>
        /// Nested types are joined to each enclosing type with "+", e.g. Inner inside Ns.Outer
        /// gives "Ns.Outer+Inner". Name is the fallback because FullName is null for generic
        /// parameters and for types built from them; a generic parameter is no nested type,
        /// although it has a declaring type, so T[] gives "T[]".
        /// </summary>
        string GetTypeReferenceText(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (type.DeclaringType != null && !type.IsGenericParameter)
                return GetTypeReferenceText(type.DeclaringType) + "+" + type.Name;
            return type.FullName ?? type.Name;
        }

        /// <summary>
        /// Writes a complete .class: the keywords and full name, generic parameters, indented
        /// extends and implements lines, and then a block holding layout directives and every
        /// declared member. Throws on null.
        /// </summary>
        public void WriteTypeDeclaration(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            var writer = this.Writer;

            writer.WriteText(".class", CodeTextType.Keyword);
            writer.WriteText(" ", CodeTextType.Normal);

            // header
            var typeKeywords = new List<string>();
            // Nested visibilities are tested first. Only a type that matches none of them reaches
            // the IsVisible branches, which then choose between private and public.
            if (type.IsNestedAssembly)
                typeKeywords.Add("nested assembly");
            else if (type.IsNestedFamANDAssem)
                typeKeywords.Add("nested famandassem");
            else if (type.IsNestedFamily)
                typeKeywords.Add("nested family");
            else if (type.IsNestedFamORAssem)
                typeKeywords.Add("nested famorassem");
            else if (type.IsNestedPrivate)
                typeKeywords.Add("nested private");
            else if (type.IsNestedPublic)
                typeKeywords.Add("nested public");
            else if (!type.IsVisible)
                typeKeywords.Add("private");
            else if (type.IsVisible)
                typeKeywords.Add("public");

            if (type.IsAutoLayout)
                typeKeywords.Add("auto");
            else if (type.IsExplicitLayout)
                typeKeywords.Add("explicit");
            else if (type.IsLayoutSequential)
                typeKeywords.Add("sequential");
            if (type.IsInterface)
                typeKeywords.Add("interface");
            // Abstract and sealed are exclusive here, so a C# static class, which has both flags,
            // is written only as "abstract".
            if (type.IsAbstract)
                typeKeywords.Add("abstract");
            else if (type.IsSealed)
                typeKeywords.Add("sealed");
            if (type.IsAnsiClass)
                typeKeywords.Add("ansi");
            else if (type.IsAutoClass)
                typeKeywords.Add("autochar");
            else if (type.IsUnicodeClass)
                typeKeywords.Add("unicode");
            if(type.Attributes.HasFlag(TypeAttributes.RTSpecialName))
                typeKeywords.Add("rtspecialname");
            if (type.IsSerializable)
                typeKeywords.Add("serializable");
            if (type.IsSpecialName)
                typeKeywords.Add("specialname");
            if (type.Attributes.HasFlag(TypeAttributes.BeforeFieldInit))
                typeKeywords.Add("beforefieldinit");

            WriteKeywordsWithTrailingSpace(typeKeywords.ToArray());
            // FullName includes the namespace, a "+" for nesting and the arity suffix, so a
            // generic definition comes out like "Ns.Box`1" followed by "<T>" from the parameter
            // list.
            writer.WriteText(type.FullName ?? type.Name, CodeTextType.Declarator);

            if (type.IsGenericTypeDefinition)
            {
                // For a generic type definition, GetGenericArguments returns the type's own
                // generic parameters, which are then written as declarations with their
                // constraints.
                var genericParams = type.GetGenericArguments();
                WriteGenericParamList(genericParams);
            }

            // The extra indent places the extends and implements lines under the header; the
            // Outdent comes before OpenBlock so the block's brace is not shifted.
            writer.Indent();

            // BaseType is null for interfaces and for System.Object, and those get no extends
            // line.
            if (type.BaseType != null)
            {
                writer.WriteLineBreak();
                writer.WriteText("extends", CodeTextType.Keyword);
                writer.WriteText(" ", CodeTextType.Normal);
                WriteTypeReference(type.BaseType);
            }

            // GetInterfaces also returns interfaces inherited through the base type and through
            // other interfaces, so this list can be longer than the type's own declaration.
            var interfaces = type.GetInterfaces();
            if (interfaces.Length > 0)
            {
                writer.WriteLineBreak();
                writer.WriteText("implements", CodeTextType.Keyword);
                writer.WriteText(" ", CodeTextType.Normal);
                for (var i = 0; i < interfaces.Length; i++)
                {
                    if (i > 0)
                        writer.WriteText(", ", CodeTextType.Operator);
                    var @interface = interfaces[i];
                    this.WriteTypeReference(@interface);
                }
            }

            writer.Outdent();

            this.OpenBlock();

            // explicit layout attributes
            if (type.IsExplicitLayout)
            {
                // .pack and .size are written only for explicit layout and only when a
                // StructLayoutAttribute is available; each value goes on its own line at the top
                // of the block.
                var structLayout = type.StructLayoutAttribute;
                if (structLayout != null)
                {
                    WriteKeywordText(".pack ");
                    writer.WriteText(structLayout.Pack.ToString());
                    writer.WriteLineBreak();
                    WriteKeywordText(".size ");
                    writer.WriteText(structLayout.Size.ToString());
                    writer.WriteLineBreak();
                }
            }

            // attributes
            var customAttributes = type.GetCustomAttributesData();
            this.WriteAttributes(customAttributes);

            // contents
            var members = type.GetMembers(
                BindingFlags.DeclaredOnly
                | BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.Public
                | BindingFlags.NonPublic);
            // DeclaredOnly leaves inherited members out. Property and event accessors are
            // themselves methods returned by GetMembers, so each one is written as a .method here
            // and named again inside its .property or .event block. Every member is followed by a
            // line break, which ends field lines that stop without one.
            foreach (MemberInfo member in members)
            {
                this.WriteMemberDeclaration(member);
                writer.WriteLineBreak();
            }

            this.CloseBlock();
        }

        /// <summary>
        /// Writes the inside of a method's block, in this order: .entrypoint, locals, .maxstack,
        /// any .override, a blank line, and then the instruction listing. It is called only between
        /// OpenBlock and CloseBlock in WriteMethodDeclaration.
        /// </summary>
        void WriteMethodBody(MethodBase method)
        {
            var customAttributes = method.GetCustomAttributesData();
            this.WriteAttributes(customAttributes);

            // The method is compared with the entry point of its own module's assembly, so
            // .entrypoint appears on exactly the method the assembly names.
            if (method.Module.Assembly.EntryPoint == method)
            {
                WriteKeywordText(".entrypoint");
                this.Writer.WriteLineBreak();
            }

            // Returning here leaves only attributes and any .entrypoint in the block, because
            // everything after it reads the method body.
            if (!MsilDecompiler.HasMethodBody(method))
                return;

            // locals
            var methodBody = method.GetMethodBody();
            // Locals are declared by position, matching the "[n]" form used for InlineVar operands
            // below. Two locals of Int32 and Ns.Foo give "[0] int32," and "[1] class Ns.Foo" on
            // separate indented lines.
            var locals = methodBody.LocalVariables;
            if (locals.Count > 0)
            {
                WriteKeywordWithTrailingSpace(".locals");
                // "init" mirrors the body's InitLocals flag and follows ".locals" on the same
                // line.
                if (methodBody.InitLocals)
                    WriteKeywordWithTrailingSpace("init");
                WriteText("(");
                this.Writer.Indent();
                this.Writer.WriteLineBreak();
                var maxIndex = locals.Count - 1;
                for (var i = 0; i <= locals.Count - 1; i++)
                {
                    var local = locals[i];
                    var localName = String.Format("[{0}]", i);
                    this.Writer.WriteText(localName, CodeTextType.Declarator);
                    WriteText(" ");
                    WriteTypeReference(local.LocalType);
                    // maxIndex stops the comma after the last local, so the closing parenthesis
                    // follows the last entry directly.
                    if (i != maxIndex) WriteText(",");
                    this.Writer.WriteLineBreak();
                }
                WriteText(")");
                this.Writer.Outdent();
                this.Writer.WriteLineBreak();
            }

            WriteKeywordWithTrailingSpace(".maxstack");
            WriteText(methodBody.MaxStackSize.ToString());
            this.Writer.WriteLineBreak();

            var methodInfo = method as MethodInfo;
            if (methodInfo != null)
            {
                // GetBaseDefinition returns the method itself when it overrides nothing, so
                // .override is written only for real overrides. It names the first declaration in
                // the hierarchy, not the nearest override, as a "Type::Name" reference like the
                // call operands.
                var baseMethodDeclaration = methodInfo.GetBaseDefinition();
                if (baseMethodDeclaration != null && baseMethodDeclaration != methodInfo)
                {
                    WriteKeywordWithTrailingSpace(".override");
                    this.WriteMemberReference(baseMethodDeclaration);
                    this.Writer.WriteLineBreak();
                }
            }

            // The blank line sets the directives apart from the instruction listing.
            this.Writer.WriteLineBreak();

            // disassembly
            var writer = this.Writer;
            var instructions = MsilDecompiler.GetMsilInstructions(method);
            foreach (Instruction instruction in instructions)
            {
                // Each label is "L_" plus the offset in four hex digits, e.g. offset 26 gives
                // "L_001A: ", the same "L_" form that branch operands use.
                writer.WriteText(String.Format("L_{0:X4}: ", instruction.Offset), CodeTextType.Normal);
                writer.WriteText(instruction.OpCode.Name, CodeTextType.Keyword);
                if (instruction.Operand != null)
                {
                    writer.WriteText(" ", CodeTextType.Normal);
                    // Type is tested before MemberInfo because every Type is also a MemberInfo; in
                    // the other order, type tokens would be written as "Type::Name" member
                    // references.
                    var operandType = instruction.Operand as Type;
                    if (operandType != null)
                    {
                        this.WriteTypeReference(operandType);
                    }
                    else
                    {
                        var operandMember = instruction.Operand as MemberInfo;
                        if (operandMember != null)
                        {
                            this.WriteMemberReference(operandMember);
                        }
                        else
                        {
                            // Switch tables join their targets with ", L_", so with the leading
                            // "(L_" every target gets an "L_" prefix, e.g. "(L_0010, L_0020)".
                            var operandBranchTargets = instruction.Operand as MsilBranchTarget[];
                            if (operandBranchTargets != null)
                            {
                                writer.WriteText("(L_", CodeTextType.Normal);
                                writer.WriteText(String.Join(", L_", operandBranchTargets), CodeTextType.Normal);
                                writer.WriteText(")", CodeTextType.Normal);
                            }
                            else
                            {
                                // A single branch target is held as a nullable struct, so HasValue
                                // decides the branch instead of a null test.
                                var operandBranchTarget = instruction.Operand as MsilBranchTarget?;
                                if (operandBranchTarget.HasValue)
                                {
                                    writer.WriteText("L_" + operandBranchTarget.ToString(), CodeTextType.Normal);
                                }
                                else
                                {
                                    // InlineVar operands, the long forms of the local and argument
                                    // instructions, are written as a bracketed index such as
                                    // "[3]"; the short forms fall through to the ToString case
                                    // below.
                                    if (instruction.OpCode.OperandType == OperandType.InlineVar)
                                    {
                                        var s = String.Format("[{0}]", instruction.Operand);
                                        WriteText(s);
                                    }
                                    else
                                    {
                                        var operandString = instruction.Operand as String;
                                        if (operandString != null)
                                        {
                                            // String operands are quoted and escaped by the C#
                                            // builder's escaping, and the text is tagged as a
                                            // literal.
                                            writer.WriteText(String.Format("\"{0}\"", CSharpDocumentBuilder.EscapeString(operandString)), CodeTextType.Literal);
                                        }
                                        else
                                        {
                                            var operandText = instruction.Operand.ToString();
                                            writer.WriteText(operandText, CodeTextType.Literal);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.Writer.WriteLineBreak();
            }
        }

        /// <summary>
        /// Writes the header in ILAsm order: access and flag keywords, pinvokeimpl, calling
        /// convention, return type, name, generic parameters, parameter list, and implementation
        /// keywords. The DllImport data read here is passed to WriteCallingConvention.
        /// </summary>
        void WriteMethodHeader(MethodBase method)
        {
            var isPInvoke = method.Attributes.HasFlag(MethodAttributes.PinvokeImpl);
            var dllImport = default(DllImportAttribute);
            // The DllImportAttribute is rebuilt from the attribute data, which a member read from
            // metadata only gives as well (it makes no attribute objects); its calling convention
            // is what the header uses.
            var dllImportData = isPInvoke ? method.GetCustomAttributesData().FirstOrDefault(a => a.Constructor.DeclaringType.FullName == typeof(DllImportAttribute).FullName) : null;
            if (dllImportData != null)
            {
                // The first constructor argument is taken as the library name. Of the named
                // arguments only CallingConvention is copied, so any other settings are not
                // reflected in the header.
                dllImport = new DllImportAttribute((string)dllImportData.ConstructorArguments[0].Value);
                foreach (var namedArgument in dllImportData.NamedArguments)
                    if (namedArgument.MemberName == "CallingConvention")
                        dllImport.CallingConvention = (CallingConvention)namedArgument.TypedValue.Value;
            }

            // method
            var methodFlags = method.Attributes;
            var writer = this.Writer;

            // Member access is one value inside MemberAccessMask, not a set of flags, so the
            // else-if chain writes at most one access keyword; compilercontrolled is the value 0
            // (PrivateScope). Final, hidebysig, static and virtual are flags of their own, each
            // written when set.
            var memberAccessFlags = methodFlags & MethodAttributes.MemberAccessMask;
            var methodKeywords = new List<string>();
            // IsAssembly is tested before the PrivateScope check; the remaining branches each
            // match one value of the access field.
            if (method.IsAssembly)
                methodKeywords.Add("assembly");
            else if (memberAccessFlags == MethodAttributes.PrivateScope)
                methodKeywords.Add("compilercontrolled");
            else if (method.IsFamilyAndAssembly)
                methodKeywords.Add("famandassem");
            else if (method.IsFamily)
                methodKeywords.Add("family");
            else if (method.IsFamilyOrAssembly)
                methodKeywords.Add("famorassem");
            else if (method.IsPrivate)
                methodKeywords.Add("private");
            else if (method.IsPublic)
                methodKeywords.Add("public");
            if (method.IsFinal)
                methodKeywords.Add("final");
            if (method.IsHideBySig)
                methodKeywords.Add("hidebysig");
            if (method.IsStatic)
                methodKeywords.Add("static");
            if (method.IsVirtual)
                methodKeywords.Add("virtual");
            // VtableLayoutMask has the same single bit as NewSlot, so this test is true exactly
            // when the method is newslot.
            if (methodFlags.HasFlag(MethodAttributes.VtableLayoutMask))
                methodKeywords.Add("newslot");
            if (method.IsAbstract)
                methodKeywords.Add("abstract");
            if (methodFlags.HasFlag(MethodAttributes.RTSpecialName))
                methodKeywords.Add("rtspecialname");
            if (method.IsSpecialName)
                methodKeywords.Add("specialname");

            WriteKeywordsWithTrailingSpace(methodKeywords);

            if (dllImport != null)
            {
                WriteKeywordText("pinvokeimpl");
                WriteText("(");
                // A space parts the parentheses from the calling convention.
                WriteText(") ");
            }

            WriteCallingConvention(method, dllImport);

            var methodInfo = method as MethodInfo;
            // Constructors are not MethodInfo, so they take Void as their result, giving e.g.
            // "void .ctor".
            var resultType = methodInfo != null ? methodInfo.ReturnType : SystemTypes.Void;
            WriteTypeReference(resultType);
            WriteText(" ");
            writer.WriteText(method.Name, CodeTextType.Declarator);

            // The generic parameters of a generic method are written as declarations, with
            // variance and constraints, right after its name.
            if (methodInfo != null && methodInfo.IsGenericMethod)
            {
                var genericParams = methodInfo.GetGenericArguments();
                WriteGenericParamList(genericParams);
            }

            WriteMethodParameters(method.GetParameters());

            var methodImplementationKeywords = new List<string>();
            var methodImplFlags = method.GetMethodImplementationFlags();
            // The code type field is two bits: IL is 0, Native is 1 and Runtime is 3, which is the
            // whole mask, so comparing with CodeTypeMask picks out runtime-implemented methods.
            var codeTypeImplFlag = methodImplFlags & MethodImplAttributes.CodeTypeMask;
            if (codeTypeImplFlag == MethodImplAttributes.IL)
                methodImplementationKeywords.Add("cil");
            else if (codeTypeImplFlag == MethodImplAttributes.Native)
                methodImplementationKeywords.Add("native");
            else if (codeTypeImplFlag == MethodImplAttributes.OPTIL)
                methodImplementationKeywords.Add("cil");
            else if (codeTypeImplFlag == MethodImplAttributes.CodeTypeMask)
                methodImplementationKeywords.Add("runtime");
            // Managed is 0, the same value as IL, and Unmanaged equals the whole ManagedMask, so
            // one masked comparison each decides managed or unmanaged.
            var managedFlag = methodImplFlags & MethodImplAttributes.ManagedMask;
            if (managedFlag == MethodImplAttributes.IL)
                methodImplementationKeywords.Add("managed");
            else if (managedFlag == MethodImplAttributes.ManagedMask)
                methodImplementationKeywords.Add("unmanaged");
            if (methodImplFlags.HasFlag(MethodImplAttributes.ForwardRef))
                methodImplementationKeywords.Add("forwardref");
            if (methodImplFlags.HasFlag(MethodImplAttributes.InternalCall))
                methodImplementationKeywords.Add("internalcall");
            if (methodImplFlags.HasFlag(MethodImplAttributes.NoInlining))
                methodImplementationKeywords.Add("noinlining");
            if (methodImplFlags.HasFlag(MethodImplAttributes.Synchronized))
                methodImplementationKeywords.Add("synchronized");
            WriteKeywordsWithTrailingSpace(methodImplementationKeywords);
        }

        /// <summary>
        /// Builds the calling-convention keywords: "instance", plus "explicit" under ExplicitThis,
        /// for non-static methods, then either "unmanaged" with a convention for P/Invoke or
        /// "default". An ordinary instance method gives "instance default ".
        /// </summary>
        void WriteCallingConvention(MethodBase method, DllImportAttribute dllImport)
        {
            var keywords = new List<string>();
            var callingConvention = method.CallingConvention;
            if (!method.IsStatic)
            {
                keywords.Add("instance");
                if(callingConvention.HasFlag(System.Reflection.CallingConventions.ExplicitThis))
                {
                    keywords.Add("explicit");
                }
            }
            if (dllImport != null)
            {
                keywords.Add("unmanaged");
                // Winapi and StdCall both map to stdcall. A convention without a case here leaves
                // just "unmanaged".
                switch (dllImport.CallingConvention)
                {
                    case CallingConvention.Cdecl:
                        keywords.Add("cdecl");
                        break;
                    case CallingConvention.FastCall:
                        keywords.Add("fastcall");
                        break;
                    case CallingConvention.Winapi:
                    case CallingConvention.StdCall:
                        keywords.Add("stdcall");
                        break;
                    case CallingConvention.ThisCall:
                        keywords.Add("thiscall");
                        break;
                }
            }
            else
            {
                // Accessors and non-P/Invoke methods pass a null dllImport, so they always end in
                // "default".
                keywords.Add("default");
            }
            WriteKeywordsWithTrailingSpace(keywords);
        }

        /// <summary>
        /// An empty list writes " () ". Otherwise each parameter goes on its own indented line, so
        /// (int a, string b) gives " (", then "int32 a," and "class System.String b", then ") ".
        /// Throws on a null array.
        /// </summary>
        void WriteMethodParameters(ParameterInfo[] parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            if (parameters.Length == 0)
            {
                WriteText(" () ");
            }
            else
            {
                WriteText(" (");
                this.Writer.Indent();
                this.Writer.WriteLineBreak();
                var maxIndex = parameters.Length - 1;
                for (var i = 0; i <= maxIndex; i++)
                {
                    var parameter = parameters[i];
                    // The in, opt and out keywords come before the type and are independent flags,
                    // so a parameter can carry more than one.
                    if (parameter.IsIn) WriteKeywordWithTrailingSpace("in");
                    if (parameter.IsOptional) WriteKeywordWithTrailingSpace("opt");
                    if (parameter.IsOut) WriteKeywordWithTrailingSpace("out");
                    this.WriteTypeReference(parameter.ParameterType);
                    WriteText(" ");
                    this.Writer.WriteText(parameter.Name, CodeTextType.Declarator);
                    if (i != maxIndex) WriteText(",");
                    this.Writer.WriteLineBreak();
                }
                this.Writer.EnsureIndent();
                this.Writer.Outdent();
                WriteText(") ");
            }
        }

        public void WriteMethodDeclaration(MethodBase method)
        {
            this.WriteKeywordText(".method");
            this.WriteText(" ");
            this.WriteMethodHeader(method);
            if (MsilDecompiler.HasMethodBody(method))
            {
                this.OpenBlock();
                this.WriteMethodBody(method);
                this.CloseBlock();
            }
        }

        /// <summary>
        /// Writes one ".field" line. When the field's type has explicit layout, the offset is
        /// written first; for a field with RVA data, the label and a .data directive follow the
        /// name.
        /// </summary>
        public void WriteFieldDeclaration(FieldInfo field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            var writer = this.Writer;

            this.WriteKeywordText(".field ");

            // For explicit layout, the FieldOffset value is written in brackets before the
            // keywords, e.g. [FieldOffset(8)] writes "[8] ". The attribute is found by its type's
            // full name, which also matches an attribute read from metadata only, and is taken out
            // of a copy of the attributes (the field's own list may be read-only) by position.
            var isExplicitLayout = field.DeclaringType != null && field.DeclaringType.IsExplicitLayout;
            var customAttributes = new List<CustomAttributeData>(field.GetCustomAttributesData());
            if (isExplicitLayout)
            {
                var fieldOffsetIndex = customAttributes.FindIndex(a => a.Constructor.DeclaringType.FullName == typeof(FieldOffsetAttribute).FullName);
                if(fieldOffsetIndex >= 0)
                {
                    var fieldOffsetData = customAttributes[fieldOffsetIndex];
                    var offset = (Int32)fieldOffsetData.ConstructorArguments[0].Value;
                    writer.WriteText("[", CodeTextType.Operator);
                    writer.WriteText(offset.ToString(), CodeTextType.Normal);
                    writer.WriteText("]", CodeTextType.Operator);
                    writer.WriteText(" ", CodeTextType.Normal);
                    customAttributes.RemoveAt(fieldOffsetIndex);
                }
            }

            var fieldKeywords = new List<string>();
            // Only one access keyword is written, following the same else-if pattern as methods;
            // initonly and literal are likewise exclusive.
            if (field.IsAssembly)
                fieldKeywords.Add("assembly");
            else if (field.IsFamilyAndAssembly)
                fieldKeywords.Add("famandassem");
            else if (field.IsFamily)
                fieldKeywords.Add("family");
            else if (field.IsFamilyOrAssembly)
                fieldKeywords.Add("famorassem");
            else if (field.IsPrivate)
                fieldKeywords.Add("private");
            else if (field.IsPublic)
                fieldKeywords.Add("public");
            if (field.IsInitOnly)
                fieldKeywords.Add("initonly");
            else if (field.IsLiteral)
                fieldKeywords.Add("literal");
            if (field.IsDefined(typeof(NonSerializedAttribute)))
                fieldKeywords.Add("notserialized");
            if (field.IsSpecialName)
                fieldKeywords.Add("specialname");
            if (field.Attributes.HasFlag(FieldAttributes.RTSpecialName))
                fieldKeywords.Add("rtspecialname");
            if (field.IsStatic)
                fieldKeywords.Add("static");
            WriteKeywordsWithTrailingSpace(fieldKeywords);
            // The field's type comes between the keywords and the name.
            WriteTypeReference(field.FieldType);
            WriteText(" ");
            writer.WriteText(field.Name, CodeTextType.Declarator);
            var rdataLabel = default(String);
            // Only fields implementing IMirrorFieldInfo can carry an RVA; any other FieldInfo ends
            // after its name.
            var mirrorField = field as IMirrorFieldInfo;
            if (mirrorField != null)
            {
                var rva = mirrorField.Rva;
                if (rva != null)
                {
                    // The label is "D_" plus the RVA in eight hex digits, e.g. RVA 0x2050 gives
                    // "D_00002050". It follows "at" on the field line and begins the .data line
                    // below.
                    rdataLabel = String.Concat("D_", rva.Value.ToString("X8"));
                    this.WriteText(" ");
                    this.WriteKeywordsWithTrailingSpace("at");
                    this.WriteText(rdataLabel);
                    writer.WriteLineBreak();
                    var rawData = mirrorField.GetRawData();
                    this.WriteKeywordWithTrailingSpace(".data");
                    this.WriteText(rdataLabel);
                    this.WriteText(" = ");
                    this.WriteKeywordWithTrailingSpace("bytearray");
                    this.WriteText("(");
                    // Up to 16 bytes stay on one line, e.g. two bytes give "( 0x01 0x02 )".
                    if (rawData.Length <= 16)
                    {
                        for (var i = 0; i < rawData.Length; i++)
                        {
                            if (i >= rawData.Length)
                                break;
                            WriteText(" 0x");
                            this.WriteText(rawData[i].ToString("X2"));
                        }
                        this.WriteText(" )");
                    }
                    else
                    {
                        writer.WriteLineBreak();
                        writer.Indent();
                        // The row count rounds up: 20 bytes give (20 + 15) / 16 = 2 rows, and the
                        // second row stops after its 4 bytes at the break below.
                        var rowCount = (rawData.Length + 15) / 16;
                        for (var row = 0; row < rowCount; row++)
                        {
                            for (var column = 0; column < 16; column++)
                            {
                                var index = row * 16 + column;
                                if (index >= rawData.Length)
                                    break;
                                if (column != 0)
                                    WriteText(" ");
                                this.WriteText("0x" + rawData[index].ToString("X2"));
                            }
                            writer.WriteLineBreak();
                        }
                        writer.Outdent();
                        // No line break follows the closing parenthesis; the member loop in
                        // WriteTypeDeclaration ends the line.
                        writer.WriteText(")", CodeTextType.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a .property header with a calling convention, type, name and index parameters ("
        /// () " when there are none), then a block with one line per accessor. Throws on null.
        /// </summary>
        public void WritePropertyDeclaration(PropertyInfo property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            var writer = this.Writer;

            // header
            var propertyKeywords = new List<string>();
            propertyKeywords.Add(".property");
            if (property.IsSpecialName)
                propertyKeywords.Add("specialname");
            if (property.Attributes.HasFlag(PropertyAttributes.RTSpecialName))
                propertyKeywords.Add("rtspecialname");

            WriteKeywordsWithTrailingSpace(propertyKeywords);

            // GetAccessors(true) includes non-public accessors. The first one decides whether the
            // header says "instance"; a property without accessors writes no calling convention.
            var accessors = property.GetAccessors(true);
            var representativeMember = accessors.FirstOrDefault();
            if (representativeMember != null)
                WriteCallingConvention(representativeMember, null);
            WriteTypeReference(property.PropertyType);
            writer.WriteText(" ", CodeTextType.Normal);
            writer.WriteText(property.Name, CodeTextType.Declarator);
            var indexParameters = property.GetIndexParameters();
            WriteMethodParameters(indexParameters);

            OpenBlock();

            var getter = property.GetGetMethod(true);
            var setter = property.GetSetMethod(true);
            for (var i = 0; i < accessors.Length; i++)
            {
                representativeMember = accessors[i];
                var category = default(String);
                // Each accessor is compared with the getter and setter found by the same
                // non-public lookup; anything else, such as an extra accessor, is written as
                // ".other".
                if (representativeMember == getter)
                    category = ".get";
                else if (representativeMember == setter)
                    category = ".set";
                else
                    category = ".other";
                this.WriteAccessor(representativeMember, category);
            }

            CloseBlock();
        }

        /// <summary>
        /// Writes one accessor line such as ".get instance default int32 get_Count () ". Only the
        /// accessor's name is written, not a "Type::Name" reference, though the text is still
        /// passed with the method itself.
        /// </summary>
        void WriteAccessor(MethodInfo accessor, String keyword)
        {
            var writer = this.Writer;

            writer.WriteText(keyword, CodeTextType.Keyword);
            writer.WriteText(" ", CodeTextType.Normal);
            // The calling convention ends with its own space.
            WriteCallingConvention(accessor, null);
            WriteTypeReference(accessor.ReturnType);
            WriteText(" ");
            writer.WriteMemberReference(accessor, accessor.Name);
            var parameters = accessor.GetParameters();
            WriteMethodParameters(parameters);
            writer.WriteLineBreak();
        }

        /// <summary>
        /// Writes a .event header with the handler type and name, then a block with the add, remove
        /// and raise methods where present, followed by each other method as ".other". Throws on
        /// null.
        /// </summary>
        public void WriteEventDeclaration(EventInfo eventInfo)
        {
            if (eventInfo == null)
                throw new ArgumentNullException("eventInfo");

            var writer = this.Writer;

            // header
            var propertyKeywords = new List<string>();
            propertyKeywords.Add(".event");
            if (eventInfo.IsSpecialName)
                propertyKeywords.Add("specialname");
            // ReservedMask has the same single bit as RTSpecialName, so this test is true exactly
            // when the event is rtspecialname.
            if (eventInfo.Attributes.HasFlag(EventAttributes.ReservedMask))
                propertyKeywords.Add("rtspecialname");

            WriteKeywordsWithTrailingSpace(propertyKeywords);

            WriteTypeReference(eventInfo.EventHandlerType);
            writer.WriteText(" ", CodeTextType.Normal);
            writer.WriteText(eventInfo.Name, CodeTextType.Declarator);

            OpenBlock();

            // Each accessor lookup includes non-public methods; a missing one, often the raise
            // method, writes no line.
            var adder = eventInfo.GetAddMethod(true);
            if (adder != null)
                WriteAccessor(adder, ".addon");
            var remover = eventInfo.GetRemoveMethod(true);
            if (remover != null)
                WriteAccessor(remover, ".removeon");
            var raiser = eventInfo.GetRaiseMethod(true);
            if (raiser != null)
                WriteAccessor(raiser, ".fire");
            var otherMethods = eventInfo.GetOtherMethods(true);
            for (var i = 0; i < otherMethods.Length; i++)
            {
                var otherMethod = otherMethods[i];
                this.WriteAccessor(otherMethod, ".other");
            }

            CloseBlock();
        }
    }
}
