using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection.Disassembly;
using Melravik.PeInspector.Reflection.Query;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Writes C# through the ICodeWriter: declarations of an assembly's types, of a type and of
    /// its members, and method bodies from their decompilation. Types and members are written as
    /// references, so that a view makes them clickable; keywords, operators, declared names,
    /// literals and comments are tagged. A method that cannot be decompiled gets a comment that
    /// says why in place of its body.
    /// </summary>
    internal class CSharpDocumentBuilder : BracedCodeDocumentBuilder
    {
        // Operator precedence, from the tightest; an operand whose precedence is looser than its
        // place allows is written in parentheses.
        private const int Primary = 0;
        /// <summary>
        /// Only the levels that the code refers to by name are declared; the binary levels 2 to 11
        /// live in BinaryPrecedences, and Relational (5) and ConditionalOr (11) match the entries
        /// there for LessThan and LogicalOr.
        /// </summary>
        private const int Unary = 1;
        private const int Relational = 5;
        private const int ConditionalOr = 11;
        private const int Conditional = 12;
        /// <summary>
        /// The loosest level; GetPrecedence never returns more than 13, so an expression written
        /// with Assignment as its limit is never put in parentheses.
        /// </summary>
        private const int Assignment = 13;

        /// <summary>
        /// Members the type itself declares, of any access and both static and instance; inherited
        /// members are left out, since they are written with the type that declares them.
        /// </summary>
        private const BindingFlags DeclaredMembers = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Keyed by full name, so only the exact built-in types map to keywords; WriteType also
        /// looks up the values to decide whether a finished type text is tagged as a keyword or
        /// written as a reference.
        /// </summary>
        private static readonly Dictionary<string, string> TypeKeywords = new Dictionary<string, string>
        {
            { "System.Void", "void" }, { "System.Object", "object" }, { "System.String", "string" }, { "System.Boolean", "bool" },
            { "System.Char", "char" }, { "System.SByte", "sbyte" }, { "System.Byte", "byte" }, { "System.Int16", "short" },
            { "System.UInt16", "ushort" }, { "System.Int32", "int" }, { "System.UInt32", "uint" }, { "System.Int64", "long" },
            { "System.UInt64", "ulong" }, { "System.Single", "float" }, { "System.Double", "double" }, { "System.Decimal", "decimal" }
        };

        /// <summary>
        /// The order of a type's members: fields, constructors, properties, events, methods,
        /// nested types.
        /// </summary>
        private static readonly MemberTypes[] MemberOrder = { MemberTypes.Field, MemberTypes.Constructor, MemberTypes.Property, MemberTypes.Event, MemberTypes.Method, MemberTypes.TypeInfo, MemberTypes.NestedType };

        /// <summary>
        /// A lower number binds tighter, as in the constants above; an operator missing from this
        /// table is treated as Primary by GetPrecedence, and AsOperation only turns a call into an
        /// operation when its operator is one of these keys.
        /// </summary>
        private static readonly Dictionary<ExpressionOperator, int> BinaryPrecedences = new Dictionary<ExpressionOperator, int>
        {
            { ExpressionOperator.Multiplication, 2 }, { ExpressionOperator.Division, 2 }, { ExpressionOperator.Modulus, 2 },
            { ExpressionOperator.Addition, 3 }, { ExpressionOperator.Subtraction, 3 },
            { ExpressionOperator.ShiftLeft, 4 }, { ExpressionOperator.ShiftRight, 4 },
            { ExpressionOperator.LessThan, 5 }, { ExpressionOperator.LessThanOrEqualTo, 5 }, { ExpressionOperator.GreaterThan, 5 }, { ExpressionOperator.GreaterThanOrEqualTo, 5 },
            { ExpressionOperator.Equality, 6 }, { ExpressionOperator.Inequality, 6 },
            { ExpressionOperator.BitwiseAnd, 7 }, { ExpressionOperator.BitwiseExclusiveOr, 8 }, { ExpressionOperator.BitwiseOr, 9 },
            { ExpressionOperator.LogicalAnd, 10 }, { ExpressionOperator.LogicalOr, 11 }
        };

        public CSharpDocumentBuilder(ICodeWriter writer, MemberInfo memberContext, Func<MethodBase, MethodDecompilation> disassemblerDelegate)
            : base(writer, memberContext, disassemblerDelegate)
        {
        }

        #region Names

        /// <summary>
        /// Escapes a string's content for a C# string literal, without the quotes.
        /// </summary>
        public static string EscapeString(string text)
        {
            // A null string throws; an empty one gives an empty result.
            if (text == null)
                throw new ArgumentNullException("text");

            // The original length is only a starting capacity; escapes make the result longer.
            var builder = new StringBuilder(text.Length);
            // Each character is escaped with the double quote as the delimiter, so a single quote
            // inside a string literal stays as it is.
            foreach (var character in text)
                builder.Append(EscapeCharacter(character, '"'));
            return builder.ToString();
        }

        /// <summary>
        /// The quote parameter is the literal's delimiter: a double quote for strings, a single
        /// quote for characters, and only that one is escaped.
        /// </summary>
        private static string EscapeCharacter(char character, char quote)
        {
            switch (character)
            {
                case '\\': return "\\\\";
                case '\0': return "\\0";
                case '\a': return "\\a";
                case '\b': return "\\b";
                case '\f': return "\\f";
                case '\n': return "\\n";
                case '\r': return "\\r";
                case '\t': return "\\t";
                case '\v': return "\\v";
            }

            // Checked after the switch; for example a double quote inside a character literal is
            // left unescaped because the quote passed in is the single quote.
            if (character == quote)
                return "\\" + quote;
            if (Char.IsControl(character) || Char.IsSurrogate(character) || character == '\u2028' || character == '\u2029')
                return "\\u" + ((int)character).ToString("X4");
            return character.ToString();
        }

        /// <summary>
        /// The type as C# names it: the keyword of a built-in type, T? for a nullable, generic
        /// arguments in angle brackets, nested types after their declaring type and a dot. The
        /// namespace is left out for a type in the namespace of <paramref name="context"/>.
        /// </summary>
        public static string GetTypeReferenceText(Type type, MemberInfo context)
        {
            // A null type throws; a null context is allowed and only means that no namespace is
            // left out.
            if (type == null)
                throw new ArgumentNullException("type");

            // The & of a by-ref type is dropped; WriteParameters writes ref or out as a keyword
            // instead.
            if (type.IsByRef)
                return GetTypeReferenceText(type.GetElementType(), context);
            // A pointer is its element type followed by *, so int* stays int*.
            if (type.IsPointer)
                return GetTypeReferenceText(type.GetElementType(), context) + "*";
            // The rank sets the commas: rank 1 gives "[]", rank 3 gives "[,,]"; the element type
            // is named recursively.
            if (type.IsArray)
                return GetTypeReferenceText(type.GetElementType(), context) + "[" + new String(',', type.GetArrayRank() - 1) + "]";
            // A generic parameter is its bare name, with no namespace or declaring type.
            if (type.IsGenericParameter)
                return type.Name;

            string keyword;
            // FullName can be null, for example for a generic type built over open parameters, so
            // it is tested before the lookup; only an exact match such as System.Int32 becomes
            // "int".
            if (type.FullName != null && TypeKeywords.TryGetValue(type.FullName, out keyword))
                return keyword;

            // For a nested type in a generic type these arguments include the declaring types'
            // arguments first, which GetTypeNameText splits off again.
            var arguments = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
            // Only a constructed Nullable becomes T?, for example Nullable of Int32 gives "int?";
            // the open definition falls through and is named like any generic type.
            if (type.IsGenericType && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition().FullName == "System.Nullable`1")
                return GetTypeReferenceText(arguments[0], context) + "?";

            // Everything else is named by its declaring types or namespace, its name and its
            // generic arguments.
            return GetTypeNameText(type, arguments, context);
        }

        /// <summary>
        /// The type's name with the arguments that belong to it; a nested type's declaring types
        /// take the arguments before its own.
        /// </summary>
        private static string GetTypeNameText(Type type, Type[] arguments, MemberInfo context)
        {
            // Example: Outer<K>.Inner<V> constructed as Outer<string>.Inner<int> arrives with
            // arguments [string, int]; the declaring arity is 1, so Outer gets [string] and
            // becomes "Outer<string>.", Inner keeps [int], and the result is
            // "Outer<string>.Inner<int>".
            string prefix;
            var declaringArity = 0;
            if (type.DeclaringType != null)
            {
                // The declaring type's own generic argument count says how many of the leading
                // arguments belong to it and its outer types.
                declaringArity = type.DeclaringType.IsGenericType ? type.DeclaringType.GetGenericArguments().Length : 0;
                prefix = GetTypeNameText(type.DeclaringType, arguments.Take(declaringArity).ToArray(), context) + ".";
            }
            else
            {
                // Only a top-level type carries the namespace; it is left out when empty or equal
                // to the context's namespace, so a type in the same namespace as the member being
                // shown appears unqualified.
                prefix = String.IsNullOrEmpty(type.Namespace) || type.Namespace == GetNamespace(context) ? "" : type.Namespace + ".";
            }

            var name = type.Name;
            // The arity suffix after the backtick is cut, so "List`1" becomes "List".
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);

            // The arguments left after the declaring types' share are this type's own; none gives
            // a name without angle brackets.
            var ownArguments = arguments.Skip(declaringArity).ToArray();
            if (ownArguments.Length > 0)
                name += "<" + String.Join(", ", ownArguments.Select(argument => GetTypeReferenceText(argument, context))) + ">";
            return prefix + name;
        }

        /// <summary>
        /// The context may be a type or a member of one; nested types are climbed out of to the
        /// outermost type, whose namespace is the one that counts, and a null context gives null.
        /// </summary>
        private static string GetNamespace(MemberInfo context)
        {
            var type = context as Type ?? (context == null ? null : context.DeclaringType);
            while (type != null && type.DeclaringType != null)
                type = type.DeclaringType;
            return type == null ? null : type.Namespace;
        }

        /// <summary>
        /// The simple name without its arity suffix, with no declaring types, namespace or
        /// arguments, as used where a type or constructor is declared.
        /// </summary>
        private static string GetTypeName(Type type)
        {
            var tick = type.Name.IndexOf('`');
            return tick < 0 ? type.Name : type.Name.Substring(0, tick);
        }

        /// <summary>
        /// Judged only by a '&lt;' in the name, which C# can't write in an identifier; attributes
        /// are not looked at.
        /// </summary>
        private static bool IsCompilerGenerated(MemberInfo member)
        {
            return member.Name.IndexOf('<') >= 0;
        }

        #endregion

        #region Text

        /// <summary>
        /// The helpers below only choose the text type; where the writer puts the text and how it
        /// indents is up to the writer.
        /// </summary>
        private void WriteOperator(string text)
        {
            this.Writer.WriteText(text, CodeTextType.Operator);
        }

        private void WriteKeyword(string keyword)
        {
            this.Writer.WriteText(keyword, CodeTextType.Keyword);
        }

        private void WriteDeclarator(string name)
        {
            this.Writer.WriteText(name, CodeTextType.Declarator);
        }

        /// <summary>
        /// The whole type text becomes one keyword or one reference; only a bare built-in name such
        /// as "int" is a keyword, while "int?", "int[]" or "List&lt;int&gt;" are written as a
        /// reference to the type.
        /// </summary>
        private void WriteType(Type type)
        {
            var text = GetTypeReferenceText(type, this.MemberContext);
            if (TypeKeywords.ContainsValue(text))
                WriteKeyword(text);
            else
                this.Writer.WriteMemberReference(type, text);
        }

        /// <summary>
        /// Writes a single-line comment and ends its line, so whatever follows starts on a new
        /// line.
        /// </summary>
        private void WriteComment(string text)
        {
            this.Writer.WriteText("// " + text, CodeTextType.Comment);
            this.Writer.WriteLineBreak();
        }

        /// <summary>
        /// Ends a block without ending its line, for a do loop's condition or an anonymous method
        /// inside an expression.
        /// </summary>
        private void CloseBlockInLine()
        {
            // Unlike CloseBlock, no line break follows "}", so the caller continues the same line,
            // as with "} while (...);".
            this.Writer.Outdent();
            WriteOperator("}");
        }

        #endregion

        #region Declarations

        /// <summary>
        /// Writes the assembly's types, by namespace; compiler-generated types are left out.
        /// </summary>
        public void WriteAssemblyDeclaration(Assembly assembly)
        {
            // A null assembly throws before anything is written.
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            // The assembly's full name opens the document as a comment line.
            WriteComment(assembly.FullName);
            // Nested types are left out here because their declaring type writes them; sorting is
            // ordinal by namespace then name, with a null namespace sorted as empty and so first,
            // and GroupBy keeps that order, so groups and the types in them come out sorted.
            var namespaces = assembly.GetAllTypes()
                .Where(type => type.DeclaringType == null && !IsCompilerGenerated(type))
                .OrderBy(type => type.Namespace ?? "", StringComparer.Ordinal).ThenBy(type => type.Name, StringComparer.Ordinal)
                .GroupBy(type => type.Namespace);
            foreach (var types in namespaces)
            {
                // A line break before each namespace group separates the groups.
                this.Writer.WriteLineBreak();
                // Types without a namespace are written at the top level, with no namespace block
                // around them.
                if (types.Key != null)
                {
                    WriteKeyword("namespace");
                    WriteText(" ");
                    WriteDeclarator(types.Key);
                    OpenBlock();
                }

                // Each type ends its own line, so the extra break before every type but the first
                // leaves one empty line between types.
                var first = true;
                foreach (var type in types)
                {
                    if (!first)
                        this.Writer.WriteLineBreak();
                    first = false;
                    WriteTypeDeclaration(type);
                }

                // Only a group that opened a namespace block closes one.
                if (types.Key != null)
                    CloseBlock();
            }
        }

        /// <summary>
        /// Writes the declaration of a type, method or constructor (with its body), field,
        /// property or event (with their accessors' bodies).
        /// </summary>
        public void WriteMemberDeclaration(MemberInfo member)
        {
            // A null member throws; a member of any other kind, such as a custom member, writes
            // nothing.
            if (member == null)
                throw new ArgumentNullException("member");

            // Constructors and methods both arrive as MethodBase and share WriteMethodDeclaration.
            if (member is Type)
                WriteTypeDeclaration((Type)member);
            else if (member is MethodBase)
                WriteMethodDeclaration((MethodBase)member);
            else if (member is FieldInfo)
                WriteFieldDeclaration((FieldInfo)member);
            else if (member is PropertyInfo)
                WritePropertyDeclaration((PropertyInfo)member);
            else if (member is EventInfo)
                WriteEventDeclaration((EventInfo)member);
        }

        public void WriteTypeDeclaration(Type type)
        {
            // A null type throws before anything is written.
            if (type == null)
                throw new ArgumentNullException("type");

            // Only the enum and delegate kinds are looked at; every other kind is told apart by
            // the type's own flags below.
            var kind = type.Kind();
            var isEnum = kind == TypeKind.Enum;
            var isDelegate = kind == TypeKind.Delegate;
            var keywords = new List<string>();
            // A top-level type that isn't public, and a nested type with assembly access, both
            // fall to "internal".
            keywords.Add(type.IsPublic || type.IsNestedPublic ? "public"
                : type.IsNestedFamily ? "protected"
                : type.IsNestedFamORAssem ? "protected internal"
                : type.IsNestedFamANDAssem ? "private protected"
                : type.IsNestedPrivate ? "private"
                : "internal");

            // Interface is checked first and enum before struct, since an enum is also a value
            // type; a delegate is a class in metadata and so is checked before the class branch.
            if (type.IsInterface)
                keywords.Add("interface");
            else if (isEnum)
                keywords.Add("enum");
            else if (isDelegate)
                keywords.Add("delegate");
            else if (type.IsValueType)
                keywords.Add("struct");
            else
            {
                // A static class is abstract and sealed in metadata.
                if (type.IsAbstract && type.IsSealed)
                    keywords.Add("static");
                else if (type.IsAbstract)
                    keywords.Add("abstract");
                else if (type.IsSealed)
                    keywords.Add("sealed");
                // Every type reaching this branch is written as a class, after at most one of
                // static, abstract or sealed.
                keywords.Add("class");
            }
            WriteKeywordsWithTrailingSpace(keywords);

            // A delegate is written as its Invoke signature ending in ";", with no base list,
            // constraints or body.
            if (isDelegate)
            {
                var invoke = type.GetMethod("Invoke");
                WriteType(invoke.ReturnType);
                WriteText(" ");
                WriteDeclarator(GetTypeName(type));
                WriteGenericParameters(type);
                WriteParameters(invoke.GetParameters());
                WriteOperator(";");
                this.Writer.WriteLineBreak();
                return;
            }

            // Enums, structs, interfaces and classes continue with their name, generic parameters,
            // base list and member block.
            WriteDeclarator(GetTypeName(type));
            WriteGenericParameters(type);

            var baseTypes = new List<Type>();
            // An enum's instance field holds its value, so that field's type is the underlying
            // type.
            var underlyingType = isEnum ? type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).First().FieldType : null;
            // Int32 is the default underlying type and is not written, so only others appear, for
            // example ": byte"; for other types the base class is listed unless it is Object or
            // ValueType, which C# leaves implicit.
            if (isEnum && underlyingType.FullName != "System.Int32")
                baseTypes.Add(underlyingType);
            else if (type.BaseType != null && type.BaseType.FullName != "System.Object" && type.BaseType.FullName != "System.ValueType")
                baseTypes.Add(type.BaseType);
            // Interfaces are listed where the type adds them, not again where a base type has.
            var inherited = type.BaseType == null ? Type.EmptyTypes : type.BaseType.GetInterfaces();
            // An enum lists no interfaces; other types list each interface the base type doesn't
            // already have, compared with MemberEqualityComparer.
            if (!isEnum)
                baseTypes.AddRange(type.GetInterfaces().Where(i => !inherited.Any(b => MemberEqualityComparer.Equal(b, i))));
            // The first entry is preceded by " : " and the others by ", ", so a type with a base
            // class and two interfaces gives " : Base, IA, IB".
            for (var i = 0; i < baseTypes.Count; i++)
            {
                WriteOperator(i == 0 ? " : " : ", ");
                WriteType(baseTypes[i]);
            }
            // Constraints are written only for a generic definition, after the base list and
            // before the block.
            WriteGenericConstraints(type.IsGenericTypeDefinition ? type.GetGenericArguments() : Type.EmptyTypes);

            // The block's members each end their own line, which CloseBlock relies on.
            OpenBlock();
            if (isEnum)
            {
                // An enum's named values are its public static fields; each is written as "Name =
                // value," including a comma after the last.
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    WriteDeclarator(field.Name);
                    WriteOperator(" = ");
                    // The raw constant is the underlying number, so the value is written as a
                    // literal such as 4, not as a member name.
                    WriteExpression(ConstantExpression.FromValue(field.GetRawConstantValue()));
                    WriteOperator(",");
                    this.Writer.WriteLineBreak();
                }
            }
            else
            {
                // Accessors are dropped because their property or event writes them; OrderBy is
                // stable, so members of one kind keep the order reflection gives, and the kinds
                // follow MemberOrder.
                var members = type.GetMembers(DeclaredMembers).Where(member => !IsCompilerGenerated(member) && !IsAccessor(member))
                    .OrderBy(member => Array.IndexOf(MemberOrder, member.MemberType)).ToList();
                for (var i = 0; i < members.Count; i++)
                {
                    // Every member ends its own line, so the break before each but the first
                    // leaves an empty line between members.
                    if (i > 0)
                        this.Writer.WriteLineBreak();
                    WriteMemberDeclaration(members[i]);
                }
            }
            CloseBlock();
        }

        /// <summary>
        /// True for the methods of properties and events, which are written with them.
        /// </summary>
        private static bool IsAccessor(MemberInfo member)
        {
            // A method counts as an accessor only when it is a special name and starts with one of
            // the four prefixes; an ordinary method named get_X, or an operator such as
            // op_Addition, is still written as a method.
            var method = member as MethodInfo;
            return method != null && method.IsSpecialName
                && (method.Name.StartsWith("get_", StringComparison.Ordinal) || method.Name.StartsWith("set_", StringComparison.Ordinal)
                    || method.Name.StartsWith("add_", StringComparison.Ordinal) || method.Name.StartsWith("remove_", StringComparison.Ordinal));
        }

        /// <summary>
        /// Writes "&lt;T, out U, in V&gt;" for a generic definition, or nothing when there are no
        /// parameters of its own.
        /// </summary>
        private void WriteGenericParameters(MemberInfo member)
        {
            var type = member as Type;
            var method = member as MethodInfo;
            // Only definitions list parameters; a constructed type or method gets an empty list
            // and writes nothing.
            var parameters = type != null && type.IsGenericTypeDefinition ? type.GetGenericArguments()
                : method != null && method.IsGenericMethodDefinition ? method.GetGenericArguments()
                : Type.EmptyTypes;
            // A nested type repeats its declaring types' parameters first.
            if (type != null && type.DeclaringType != null && type.DeclaringType.IsGenericTypeDefinition)
                parameters = parameters.Skip(type.DeclaringType.GetGenericArguments().Length).ToArray();
            // After the declaring types' share is removed, a nested type with no parameters of its
            // own writes no angle brackets.
            if (parameters.Length == 0)
                return;

            WriteOperator("<");
            for (var i = 0; i < parameters.Length; i++)
            {
                if (i > 0)
                    WriteOperator(", ");
                // Covariance is written as out and contravariance as in, ahead of the parameter
                // name.
                if (parameters[i].GenericParameterAttributes.HasFlag(GenericParameterAttributes.Covariant))
                    WriteKeywordWithTrailingSpace("out");
                else if (parameters[i].GenericParameterAttributes.HasFlag(GenericParameterAttributes.Contravariant))
                    WriteKeywordWithTrailingSpace("in");
                WriteDeclarator(parameters[i].Name);
            }
            WriteOperator(">");
        }

        /// <summary>
        /// Each constraint is kept as an action so that "where T :" is written only when the list
        /// is not empty and the separators fall between the items; the order is struct or class,
        /// then types, then new(), as C# requires.
        /// </summary>
        private void WriteGenericConstraints(Type[] parameters)
        {
            foreach (var parameter in parameters)
            {
                var attributes = parameter.GenericParameterAttributes;
                var constraints = new List<Action>();
                // A struct constraint wins over class; only one of the two keywords is written.
                if (attributes.HasFlag(GenericParameterAttributes.NotNullableValueTypeConstraint))
                    constraints.Add(() => WriteKeyword("struct"));
                else if (attributes.HasFlag(GenericParameterAttributes.ReferenceTypeConstraint))
                    constraints.Add(() => WriteKeyword("class"));
                // A struct-constrained parameter carries System.ValueType as a type constraint in
                // metadata, which "struct" already says, so it is skipped.
                foreach (var constraint in parameter.GetGenericParameterConstraints().Where(c => c.FullName != "System.ValueType"))
                    constraints.Add(() => WriteType(constraint));
                // The struct constraint sets the default constructor flag in metadata too, so
                // new() is added only without it.
                if (attributes.HasFlag(GenericParameterAttributes.DefaultConstructorConstraint) && !attributes.HasFlag(GenericParameterAttributes.NotNullableValueTypeConstraint))
                    constraints.Add(() => { WriteKeyword("new"); WriteOperator("()"); });
                // A parameter with no constraints writes no where clause at all.
                if (constraints.Count == 0)
                    continue;

                // Each clause goes on the same line as the preceding text, one " where" clause per
                // constrained parameter.
                WriteText(" ");
                WriteKeywordWithTrailingSpace("where");
                // The parameter name is plain text here, not a declarator, since it was declared
                // in the parameter list.
                WriteText(parameter.Name);
                WriteOperator(" : ");
                for (var i = 0; i < constraints.Count; i++)
                {
                    if (i > 0)
                        WriteOperator(", ");
                    constraints[i]();
                }
            }
        }

        /// <summary>
        /// The access and the other modifiers of a method, or of a property or event by its
        /// accessor. Interface members have none.
        /// </summary>
        private List<string> GetModifiers(MethodBase method)
        {
            // The access keyword, when there is one, is always first in the list; WriteAccessor
            // depends on that.
            var keywords = new List<string>();
            // Members of an interface get no keywords at all, not even the access.
            if (method.DeclaringType != null && method.DeclaringType.IsInterface)
                return keywords;

            // A static constructor has no access modifier, so it gets only "static".
            if (!(method.IsStatic && method is ConstructorInfo))
            {
                keywords.Add(method.IsPublic ? "public"
                    : method.IsFamily ? "protected"
                    : method.IsFamilyOrAssembly ? "protected internal"
                    : method.IsFamilyAndAssembly ? "private protected"
                    : method.IsAssembly ? "internal"
                    : "private");
            }
            // Static follows the access, as in "public static".
            if (method.IsStatic)
                keywords.Add("static");
            // A P/Invoke method or one implemented by the runtime is written as extern.
            if ((method.Attributes & MethodAttributes.PinvokeImpl) != 0 || (method.GetMethodImplementationFlags() & MethodImplAttributes.InternalCall) != 0)
                keywords.Add("extern");

            // A new slot starts a virtual method; otherwise the method overrides one. An
            // interface's method implemented without virtual is final and a new slot.
            var isNewSlot = (method.Attributes & MethodAttributes.NewSlot) != 0;
            // Abstract with a new slot is "abstract" and without one "abstract override"; virtual
            // without a new slot overrides, sealed when final; virtual with a new slot is
            // "virtual" unless final, as for a non-virtual interface implementation, which gets no
            // keyword, for example just "public void Dispose()".
            if (method.IsAbstract)
                keywords.Add(isNewSlot ? "abstract" : "abstract override");
            else if (method.IsVirtual && !isNewSlot)
                keywords.Add(method.IsFinal ? "sealed override" : "override");
            else if (method.IsVirtual && !method.IsFinal)
                keywords.Add("virtual");
            // The list may be empty, in which case WriteKeywordsWithTrailingSpace is given nothing
            // to write.
            return keywords;
        }

        /// <summary>
        /// Parameters are written as "(ref T a, U b)", each with its keyword, type and name.
        /// </summary>
        private void WriteParameters(ParameterInfo[] parameters)
        {
            WriteOperator("(");
            for (var i = 0; i < parameters.Length; i++)
            {
                if (i > 0)
                    WriteOperator(", ");
                var parameter = parameters[i];
                // Out is chosen by the parameter's out flag; any other by-ref parameter is ref,
                // and the type text below has already lost its &.
                if (parameter.ParameterType.IsByRef)
                    WriteKeywordWithTrailingSpace(parameter.IsOut ? "out" : "ref");
                WriteType(parameter.ParameterType);
                WriteText(" ");
                // A parameter without a name is called "arg" plus its position, for example
                // "arg0".
                WriteDeclarator(parameter.Name ?? "arg" + parameter.Position);
            }
            WriteOperator(")");
        }

        private void WriteMethodDeclaration(MethodBase method)
        {
            // A constructor is not a MethodInfo, so it has no return type or generic parameters
            // and is named after its type.
            var methodInfo = method as MethodInfo;
            WriteKeywordsWithTrailingSpace(GetModifiers(method));
            if (methodInfo != null)
            {
                // The return type comes first, then the name as a declarator that is also a
                // reference to the method.
                WriteType(methodInfo.ReturnType);
                WriteText(" ");
                this.Writer.WriteMemberReference(method, method.Name, CodeTextType.Declarator);
                WriteGenericParameters(method);
            }
            else
            {
                // A constructor, static or not, is named after its declaring type without the
                // arity suffix.
                this.Writer.WriteMemberReference(method, GetTypeName(method.DeclaringType), CodeTextType.Declarator);
            }
            // Parameters follow the name or generic parameter list.
            WriteParameters(method.GetParameters());
            // Constraints come after the parameters, and only for a generic method definition.
            if (methodInfo != null)
                WriteGenericConstraints(methodInfo.IsGenericMethodDefinition ? methodInfo.GetGenericArguments() : Type.EmptyTypes);
            // The body, or ";" when there is none, finishes the declaration and its line.
            WriteBody(method);
        }

        /// <summary>
        /// Writes ";" for a method without a body, else the decompiled body in a block (with a
        /// constructor's base or this call before it), or a comment when the decompiler fails.
        /// </summary>
        private void WriteBody(MethodBase method)
        {
            // A method without a body, such as an abstract or extern one, ends in ";".
            if (!MsilDecompiler.HasMethodBody(method))
            {
                WriteOperator(";");
                this.Writer.WriteLineBreak();
                return;
            }

            MethodDecompilation decompilation;
            try
            {
                decompilation = this.DisassemblerDelegate(method);
            }
            catch (Exception e)
            {
                // The failure message goes in a comment inside an otherwise empty block, so the
                // declaration still reads as complete.
                OpenBlock();
                WriteComment(String.Format(Messages.DecompilationFailedComment, e.Message));
                CloseBlock();
                return;
            }

            // A call of the base type's parameterless constructor goes without saying.
            var constructor = decompilation.Constructor;
            // A constructor call on the same declaring type is written as this; any other is
            // written as base.
            var isThisCall = constructor != null && MemberEqualityComparer.Equal(constructor.DeclaringType, method.DeclaringType);
            // A base call without arguments is left out, while a this call is always written.
            if (constructor != null && (isThisCall || decompilation.ConstructorArguments.Count > 0))
            {
                // Indent and the line break put ": base(...)" on its own indented line under the
                // signature; Outdent comes back before OpenBlock, so "{" returns to the
                // signature's level.
                this.Writer.Indent();
                this.Writer.WriteLineBreak();
                WriteOperator(": ");
                this.Writer.WriteMemberReference(constructor, isThisCall ? "this" : "base", CodeTextType.Keyword);
                WriteArguments(decompilation.ConstructorArguments, "(", ")");
                this.Writer.Outdent();
            }

            OpenBlock();
            var bodyEventArgs = new MethodBodyEventArgs(method, method.GetMethodBody(), decompilation);
            OnMethodBodyStart(bodyEventArgs);
            // Statements are written one by one through WriteStatement, which raises the
            // per-statement events.
            WriteStatements(decompilation.Statements);
            OnMethodBodyEnd(bodyEventArgs);
            CloseBlock();
        }

        /// <summary>
        /// Fields are written with access, modifiers, type, name and, for a constant, its value.
        /// </summary>
        private void WriteFieldDeclaration(FieldInfo field)
        {
            var keywords = new List<string>();
            // The access chain runs from public to private; a field with none of the named
            // accesses is private.
            keywords.Add(field.IsPublic ? "public"
                : field.IsFamily ? "protected"
                : field.IsFamilyOrAssembly ? "protected internal"
                : field.IsFamilyAndAssembly ? "private protected"
                : field.IsAssembly ? "internal"
                : "private");
            // A constant is written as const only, since C# makes it static without the keyword
            // and it can't be readonly.
            if (field.IsLiteral)
                keywords.Add("const");
            else
            {
                if (field.IsStatic)
                    keywords.Add("static");
                if (field.IsInitOnly)
                    keywords.Add("readonly");
            }
            WriteKeywordsWithTrailingSpace(keywords);
            WriteType(field.FieldType);
            WriteText(" ");
            // The name is a declarator that is also a reference to the field.
            this.Writer.WriteMemberReference(field, field.Name, CodeTextType.Declarator);
            if (field.IsLiteral)
            {
                WriteOperator(" = ");
                WriteExpression(MsilDecompiler.CoerceExpression(ConstantExpression.FromValue(field.GetRawConstantValue()), field.FieldType, null));
            }
            WriteOperator(";");
            this.Writer.WriteLineBreak();
        }

        private void WritePropertyDeclaration(PropertyInfo property)
        {
            // Non-public accessors are fetched too, so a property with a private setter still
            // shows it.
            var getter = property.GetGetMethod(true);
            var setter = property.GetSetMethod(true);
            // The property's modifiers are taken from the getter, or from the setter when there is
            // no getter.
            var accessor = getter ?? setter;
            WriteKeywordsWithTrailingSpace(GetModifiers(accessor));
            WriteType(property.PropertyType);
            WriteText(" ");
            var indexParameters = property.GetIndexParameters();
            // An indexer is named by the this keyword, which refers to the property, and its index
            // parameters follow through WriteParameters.
            if (indexParameters.Length > 0)
            {
                this.Writer.WriteMemberReference(property, "this", CodeTextType.Keyword);
                WriteParameters(indexParameters);
            }
            else
            {
                this.Writer.WriteMemberReference(property, property.Name, CodeTextType.Declarator);
            }

            // The getter is written before the setter; a missing one is skipped by WriteAccessor.
            OpenBlock();
            WriteAccessor(accessor, getter, "get");
            WriteAccessor(accessor, setter, "set");
            CloseBlock();
        }

        private void WriteEventDeclaration(EventInfo @event)
        {
            // Non-public accessors are fetched, as for properties.
            var adder = @event.GetAddMethod(true);
            var remover = @event.GetRemoveMethod(true);
            // The event's modifiers come from the add method.
            WriteKeywordsWithTrailingSpace(GetModifiers(adder));
            WriteKeywordWithTrailingSpace("event");
            WriteType(@event.EventHandlerType);
            WriteText(" ");
            this.Writer.WriteMemberReference(@event, @event.Name, CodeTextType.Declarator);

            OpenBlock();
            // Both accessors are compared with the add method, so the remover shows its access
            // only when it differs.
            WriteAccessor(adder, adder, "add");
            WriteAccessor(adder, remover, "remove");
            CloseBlock();
        }

        /// <summary>
        /// An accessor with its body; its access is written where it differs from the member's.
        /// </summary>
        private void WriteAccessor(MethodBase memberAccessor, MethodBase accessor, string keyword)
        {
            // A missing accessor writes nothing.
            if (accessor == null)
                return;

            // The first modifier is the access, so only access is compared; for example a public
            // property with a private setter writes "private set", while an interface member
            // writes none on either side.
            var access = GetModifiers(accessor).Take(1).ToList();
            if (!access.SequenceEqual(GetModifiers(memberAccessor).Take(1)))
                WriteKeywordsWithTrailingSpace(access);
            // The keyword get, set, add or remove is a reference to the accessor method.
            this.Writer.WriteMemberReference(accessor, keyword, CodeTextType.Keyword);
            // Each accessor has its own body or ";".
            WriteBody(accessor);
        }

        #endregion

        #region Statements

        /// <summary>
        /// Statements are written in the order given.
        /// </summary>
        private void WriteStatements(IEnumerable<Statement> statements)
        {
            foreach (var statement in statements)
                WriteStatement(statement);
        }

        /// <summary>
        /// Writes the statement and its line break, raising the statement events around it.
        /// </summary>
        private void WriteStatement(Statement statement)
        {
            // One event argument is shared by the start, header end and end events of the same
            // statement.
            var e = new StatementEventArgs(statement);
            OnStatementStart(e);

            // Compound statements write their own blocks and line breaks; a try statement gets no
            // header end event, since its writer isn't given the event argument.
            if (statement is ConditionStatement)
                WriteConditionStatement((ConditionStatement)statement, e);
            else if (statement is LoopStatement)
                WriteLoopStatement((LoopStatement)statement, e);
            else if (statement is IteratorLoop)
                WriteIteratorLoop((IteratorLoop)statement, e);
            else if (statement is SwitchStatement)
                WriteSwitchStatement((SwitchStatement)statement, e);
            else if (statement is TryBlock)
                WriteTryBlock((TryBlock)statement);
            else if (statement is LabelStatement)
            {
                // A label is "name:" on a line of its own, with no ";".
                WriteDeclarator(((LabelStatement)statement).Label.Name);
                WriteOperator(":");
                this.Writer.WriteLineBreak();
            }
            else
            {
                // All other statements end in ";" and a line break.
                WriteSimpleStatement(statement);
                WriteOperator(";");
                this.Writer.WriteLineBreak();
            }

            OnStatementEnd(e);
        }

        /// <summary>
        /// Writes a statement without a body, up to its ";".
        /// </summary>
        private void WriteSimpleStatement(Statement statement)
        {
            // At most one of these casts succeeds; the chain below checks them in order.
            var declaration = statement as VariableDeclarationStatement;
            var assignment = statement as AssignmentStatement;
            var expressionStatement = statement as ExpressionStatement;
            var returnStatement = statement as ReturnStatement;
            var throwStatement = statement as ThrowStatement;
            var branch = statement as BranchStatement;

            if (declaration != null)
            {
                // A declaration uses the variable's static type, for example "int i = 0".
                WriteType(declaration.Variable.StaticVariableType);
                WriteText(" ");
                WriteDeclarator(declaration.Variable.Name);
                if (declaration.Initializer != null)
                {
                    WriteOperator(" = ");
                    WriteExpression(declaration.Initializer);
                }
            }
            else if (assignment != null)
            {
                // The target is written at Unary so that a looser target expression would get
                // parentheses; the value is written at the loosest level.
                WriteExpression(assignment.Variable, Unary);
                WriteOperator(" = ");
                WriteExpression(assignment.Initializer);
            }
            else if (expressionStatement != null)
                WriteExpression(expressionStatement.Expression);
            else if (returnStatement != null)
            {
                // A return without an expression is a bare "return".
                WriteKeyword("return");
                if (returnStatement.Expression != null)
                {
                    WriteText(" ");
                    WriteExpression(returnStatement.Expression);
                }
            }
            else if (throwStatement != null)
            {
                // A throw without an exception is a bare "throw", which rethrows inside a catch.
                WriteKeyword("throw");
                if (throwStatement.Exception != null)
                {
                    WriteText(" ");
                    WriteExpression(throwStatement.Exception);
                }
            }
            else if (branch != null)
            {
                // A branch is a goto to the target's name.
                WriteKeywordWithTrailingSpace("goto");
                WriteText(branch.Target.Name);
            }
            else if (statement is LoopExitStatement)
                WriteKeyword("break");
            else if (statement is LoopContinueStatement)
                WriteKeyword("continue");
            else if (!(statement is EmptyStatement))
                WriteText(statement.ToString());
        }

        /// <summary>
        /// The header end event is raised after the condition's ")" and before "{".
        /// </summary>
        private void WriteConditionStatement(ConditionStatement statement, StatementEventArgs e)
        {
            // The condition is written at the loosest level, so it is never put in a second pair
            // of parentheses.
            WriteKeyword("if");
            WriteOperator(" (");
            WriteExpression(statement.Condition);
            WriteOperator(")");
            OnStatementHeaderEnd(e);
            OpenBlock();
            // The true branch is always a block, even for a single statement.
            WriteStatements(statement.TrueStatements);
            CloseBlock();

            // An else whose only statement is an if is written as else if.
            if (statement.FalseStatements.Count == 1 && statement.FalseStatements[0] is ConditionStatement)
            {
                // CloseBlock ended the line, so the else starts on a new line, and the nested if
                // is written through WriteStatement so it raises its own events.
                WriteKeywordWithTrailingSpace("else");
                WriteStatement(statement.FalseStatements[0]);
            }
            else if (statement.FalseStatements.Count > 0)
            {
                // Any other non-empty false branch becomes an else block; an empty one writes no
                // else.
                WriteKeyword("else");
                OpenBlock();
                WriteStatements(statement.FalseStatements);
                CloseBlock();
            }
        }

        private void WriteLoopStatement(LoopStatement loop, StatementEventArgs e)
        {
            // A loop without a condition loops forever, written as "while (true)".
            var condition = loop.Condition ?? BooleanConstantExpression.True;
            // A loop that tests first is a while loop; one that tests after its body is a do loop.
            if (loop.EvaluateInitially)
            {
                WriteKeyword("while");
                WriteOperator(" (");
                WriteExpression(condition);
                WriteOperator(")");
                OnStatementHeaderEnd(e);
                OpenBlock();
                WriteStatements(loop.Statements);
                CloseBlock();
            }
            else
            {
                WriteKeyword("do");
                // For a do loop the header ends right after "do", since the condition comes at the
                // end.
                OnStatementHeaderEnd(e);
                OpenBlock();
                WriteStatements(loop.Statements);
                // "}" is closed in line so the condition follows on the same line, as "} while
                // (x);".
                CloseBlockInLine();
                WriteText(" ");
                WriteKeyword("while");
                WriteOperator(" (");
                WriteExpression(condition);
                // ");" is written as one operator and the line ends here, since WriteStatement
                // adds no break for loops.
                WriteOperator(");");
                this.Writer.WriteLineBreak();
            }
        }

        /// <summary>
        /// Written as "foreach (T x in source)" with the element variable's static type.
        /// </summary>
        private void WriteIteratorLoop(IteratorLoop loop, StatementEventArgs e)
        {
            WriteKeyword("foreach");
            WriteOperator(" (");
            WriteType(loop.ElementVariable.StaticVariableType);
            WriteText(" ");
            WriteDeclarator(loop.ElementVariable.Name);
            WriteText(" ");
            WriteKeywordWithTrailingSpace("in");
            // The source is written at the loosest level.
            WriteExpression(loop.Source);
            WriteOperator(")");
            OnStatementHeaderEnd(e);
            OpenBlock();
            WriteStatements(loop.Statements);
            CloseBlock();
        }

        /// <summary>
        /// A case block with a null label is the default case; a case without statements shares
        /// the statements of the next.
        /// </summary>
        private void WriteSwitchStatement(SwitchStatement statement, StatementEventArgs e)
        {
            // The header end event follows the switch's ")".
            WriteKeyword("switch");
            WriteOperator(" (");
            WriteExpression(statement.SwitchExpression);
            WriteOperator(")");
            OnStatementHeaderEnd(e);
            OpenBlock();
            foreach (var caseBlock in statement.CaseBlocks)
            {
                // A block with no label is the default case.
                if (caseBlock.Label == null)
                    WriteKeyword("default");
                else
                {
                    WriteKeywordWithTrailingSpace("case");
                    WriteExpression(caseBlock.Label);
                }
                // Each label is on its own line with its statements indented one more level under
                // it; a block without statements leaves its label directly above the next label,
                // so they share statements.
                WriteOperator(":");
                this.Writer.WriteLineBreak();
                this.Writer.Indent();
                WriteStatements(caseBlock.Statements);
                this.Writer.Outdent();
            }
            // CloseBlock ends the switch block and its line.
            CloseBlock();
        }

        /// <summary>
        /// A try with only a finally around a try with only catches, as compilers nest
        /// try/catch/finally, is written as one statement.
        /// </summary>
        private void WriteTryBlock(TryBlock block)
        {
            // The statements and catches may be replaced by the inner try's below; the finally
            // always comes from this block.
            var tryStatements = block.TryStatements;
            var catchBlocks = block.CatchBlocks;
            var inner = tryStatements.Count == 1 ? tryStatements[0] as TryBlock : null;
            // The merge needs this block to have no catches and exactly one statement, an inner
            // try with catches but no finally; then "try { a } catch { b }" wrapped in "try { ...
            // } finally { c }" is written as "try { a } catch { b } finally { c }".
            if (inner != null && catchBlocks.Count == 0 && inner.CatchBlocks.Count > 0 && inner.FinallyStatements.Count == 0)
            {
                tryStatements = inner.TryStatements;
                catchBlocks = inner.CatchBlocks;
            }

            WriteKeyword("try");
            OpenBlock();
            WriteStatements(tryStatements);
            CloseBlock();
            // Each catch follows the try block on its own line.
            foreach (var catchBlock in catchBlocks)
            {
                WriteKeyword("catch");
                var variable = catchBlock.ExceptionVariable;
                // The type comes from the exception variable when there is one, else from the
                // catch block.
                var type = variable != null ? variable.StaticVariableType : catchBlock.ExceptionType;
                // A catch with no type or with Object catches everything and is written as a bare
                // "catch".
                if (type != null && type.FullName != "System.Object")
                {
                    WriteOperator(" (");
                    WriteType(type);
                    if (variable != null)
                    {
                        WriteText(" ");
                        WriteDeclarator(variable.Name);
                    }
                    WriteOperator(")");
                }
                OpenBlock();
                WriteStatements(catchBlock.Statements);
                CloseBlock();
            }
            // The finally is from the outer block whether or not the catches were merged.
            if (block.FinallyStatements.Count > 0)
            {
                WriteKeyword("finally");
                OpenBlock();
                WriteStatements(block.FinallyStatements);
                CloseBlock();
            }
        }

        #endregion

        #region Expressions

        /// <summary>
        /// The returned level is compared by WriteExpression with the limit of the place where the
        /// expression is written.
        /// </summary>
        private static int GetPrecedence(Expression expression)
        {
            var binary = expression as BinaryOperationExpression;
            var cast = expression as CastExpression;
            var call = expression as BoundFunctionCallExpression;
            int precedence;

            if (binary != null)
                return BinaryPrecedences.TryGetValue(binary.Operator, out precedence) ? precedence : Primary;
            if (cast != null)
                return cast.IsAs ? Relational : Unary;
            if (expression is UnaryOperationExpression || expression is IndirectExpression)
                return Unary;
            if (expression is TypeCheckExpression)
                return Relational;
            if (expression is ConditionalExpression)
                return Conditional;
            // Lambdas, assignments and queries bind loosest, so they get parentheses anywhere but
            // at the top of an expression.
            if (expression is LambdaExpression || expression is AssignmentExpression || expression is QueryExpressionBase)
                return Assignment;
            // A setter call is written as "x.P = v" by WriteCall, so it counts as an assignment
            // here.
            if (call != null && call.BoundFunction is BoundMethodCallFunction && IsSetter(((BoundMethodCallFunction)call.BoundFunction).Method))
                return Assignment;
            // Everything else, such as constants, references and ordinary calls, is primary.
            return Primary;
        }

        /// <summary>
        /// A call of a user-defined binary operator (op_Addition, op_Equality...) as the operation
        /// it stands for; any other expression as it is.
        /// </summary>
        private static Expression AsOperation(Expression expression)
        {
            // Only a call of a static special-name method with exactly two arguments can be an
            // operator.
            var call = expression as BoundFunctionCallExpression;
            var function = call == null ? null : call.BoundFunction as BoundMethodCallFunction;
            if (function == null || !function.Method.IsSpecialName || !function.Method.IsStatic || call.Arguments.Count != 2)
                return expression;

            // The operator is found by comparing each table operator's MethodName with the
            // method's name, for example Addition for op_Addition; an operator outside the table
            // leaves the call as it is.
            var @operator = BinaryPrecedences.Keys.FirstOrDefault(candidate => candidate.MethodName == function.Method.Name);
            // The method is kept on the new operation.
            return @operator == null ? expression : new BinaryOperationExpression(call.Arguments[0], call.Arguments[1], @operator, function.Method);
        }

        /// <summary>
        /// A setter is recognised by special name and the "set_" prefix, as IsAccessor does.
        /// </summary>
        private static bool IsSetter(MethodInfo method)
        {
            return method.IsSpecialName && method.Name.StartsWith("set_", StringComparison.Ordinal);
        }

        /// <summary>
        /// Written at the loosest level, so the expression itself is never put in parentheses.
        /// </summary>
        private void WriteExpression(Expression expression)
        {
            WriteExpression(expression, Assignment);
        }

        /// <summary>
        /// Writes the expression, in parentheses when it binds more loosely than
        /// <paramref name="precedence"/>.
        /// </summary>
        private void WriteExpression(Expression expression, int precedence)
        {
            // The rewrite comes first so that an operator-method call gets the operator's
            // precedence; for example a call of op_Addition takes level 3.
            expression = AsOperation(expression);
            // Only a strictly looser expression is put in parentheses; for example in (a + b) * c
            // the left operand has level 3 and the place allows 2, so it keeps its parentheses.
            var parenthesize = GetPrecedence(expression) > precedence;
            if (parenthesize)
                WriteOperator("(");
            WriteExpressionCore(expression);
            if (parenthesize)
                WriteOperator(")");
        }

        private void WriteExpressionCore(Expression expression)
        {
            // An enum constant is tested before ConstantExpression, so one that is also a
            // ConstantExpression gets its member name rather than a bare number.
            if (expression is EnumConstantExpression)
                WriteEnumConstant((EnumConstantExpression)expression);
            else if (expression is ConstantExpression)
                WriteConstant(((ConstantExpression)expression).Value);
            else if (expression is BoundVariableReferenceExpression)
                WriteText(((BoundVariableReferenceExpression)expression).Variable.Name);
            else if (expression is InstanceReferenceExpression)
                WriteKeyword("this");
            else if (expression is FieldReferenceExpression)
            {
                var field = (FieldReferenceExpression)expression;
                // An instance field is "instance.Field"; a static one is "Type.Field".
                WriteMemberAccess(field.Instance, field.Field.DeclaringType);
                this.Writer.WriteMemberReference(field.Field, field.Field.Name);
            }
            else if (expression is PropertyReferenceExpression)
            {
                var property = (PropertyReferenceExpression)expression;
                WriteMemberAccess(property.Instance, property.Property.DeclaringType);
                this.Writer.WriteMemberReference(property.Property, property.Property.Name);
            }
            else if (expression is BoundFunctionCallExpression)
                WriteCall((BoundFunctionCallExpression)expression);
            else if (expression is BoundConstructorExpression)
                WriteConstruction((BoundConstructorExpression)expression);
            else if (expression is UnboundNewObjectExpression)
            {
                var newObject = (UnboundNewObjectExpression)expression;
                WriteKeywordWithTrailingSpace("new");
                // The type may be unresolved, in which case only its name is written.
                WriteTypeReference(newObject.Type);
                WriteArguments(newObject.Arguments, "(", ")");
            }
            else if (expression is ObjectInitializerExpression)
                WriteObjectInitializer((ObjectInitializerExpression)expression);
            else if (expression is NewArrayExpression)
            {
                // A jagged element type is stripped down to its innermost element, collecting its
                // ranks; for example a new array of int[] with length n gives "new int[n][]".
                var newArray = (NewArrayExpression)expression;
                var elementType = newArray.ElementType;
                var ranks = "";
                for (; elementType.IsArray; elementType = elementType.GetElementType())
                    ranks += "[" + new String(',', elementType.GetArrayRank() - 1) + "]";
                WriteKeywordWithTrailingSpace("new");
                WriteType(elementType);
                WriteOperator("[");
                WriteExpression(newArray.Length);
                // The collected ranks follow the length's "]".
                WriteOperator("]" + ranks);
            }
            else if (expression is NewImplicitArrayExpression)
            {
                var newArray = (NewImplicitArrayExpression)expression;
                WriteKeywordWithTrailingSpace("new");
                WriteType(newArray.ElementType);
                WriteOperator("[]");
                // Elements are written as " { a, b }" after "new T[]".
                WriteArguments(newArray.Arguments, " { ", " }");
            }
            else if (expression is IndexerExpression)
            {
                // The first argument is the indexed object and the rest are the indices, so the
                // arguments [a, i, j] give "a[i, j]".
                var indexer = (IndexerExpression)expression;
                WriteExpression(indexer.Arguments[0], Primary);
                WriteArguments(indexer.Arguments.Skip(1).ToList(), "[", "]");
            }
            else if (expression is BinaryOperationExpression)
            {
                var binary = (BinaryOperationExpression)expression;
                var precedence = GetPrecedence(binary);
                // The left operand may have the same level and the right one must bind tighter, so
                // a - (b - c) keeps its parentheses while (a - b) - c loses them.
                WriteExpression(binary.Left, precedence);
                // The operator symbol is written with a space on each side.
                WriteOperator(" " + binary.Operator.Symbol + " ");
                WriteExpression(binary.Right, precedence - 1);
            }
            else if (expression is UnaryOperationExpression)
            {
                var unary = (UnaryOperationExpression)expression;
                // The operand is written at Unary, so -(a + b) keeps its parentheses.
                WriteOperator(unary.Operator.Symbol);
                WriteExpression(unary.Operand, Unary);
            }
            else if (expression is CastExpression)
            {
                var cast = (CastExpression)expression;
                if (cast.IsAs)
                {
                    // The operand of as is written at the relational level, which leaves an
                    // equal-level operand unparenthesized.
                    WriteExpression(cast.Operand, Relational);
                    WriteText(" ");
                    WriteKeywordWithTrailingSpace("as");
                    WriteType(cast.TargetType);
                }
                else
                {
                    // The target type goes in parentheses before the operand, which is written at
                    // Unary.
                    WriteOperator("(");
                    WriteType(cast.TargetType);
                    WriteOperator(")");
                    WriteExpression(cast.Operand, Unary);
                }
            }
            else if (expression is TypeCheckExpression)
            {
                var typeCheck = (TypeCheckExpression)expression;
                // The is check follows the same rule as the as cast.
                WriteExpression(typeCheck.Operand, Relational);
                WriteText(" ");
                WriteKeywordWithTrailingSpace("is");
                WriteType(typeCheck.Type);
            }
            else if (expression is ConditionalExpression)
            {
                var conditional = (ConditionalExpression)expression;
                // The condition is limited to ConditionalOr, so a nested conditional or an
                // assignment in it gets parentheses, while the two values may be conditionals
                // themselves without them.
                WriteExpression(conditional.Condition, ConditionalOr);
                WriteOperator(" ? ");
                WriteExpression(conditional.TrueValue, Conditional);
                WriteOperator(" : ");
                WriteExpression(conditional.FalseValue, Conditional);
            }
            else if (expression is LambdaExpression)
            {
                var lambda = (LambdaExpression)expression;
                // A single parameter is written without parentheses; none or several are written
                // as "(a, b)" in plain text.
                if (lambda.Parameters.Count == 1)
                    WriteDeclarator(lambda.Parameters[0].Name);
                else
                {
                    WriteOperator("(");
                    WriteText(String.Join(", ", lambda.Parameters.Select(parameter => parameter.Name)));
                    WriteOperator(")");
                }
                WriteOperator(" => ");
                // The lambda body is written at the loosest level.
                WriteExpression(lambda.Body);
            }
            else if (expression is AnonymousMethodExpression)
            {
                var anonymousMethod = (AnonymousMethodExpression)expression;
                // An anonymous method is written as "delegate (T x)" with typed parameters and a
                // block.
                WriteKeyword("delegate");
                WriteOperator(" (");
                for (var i = 0; i < anonymousMethod.Parameters.Count; i++)
                {
                    if (i > 0)
                        WriteOperator(", ");
                    WriteType(anonymousMethod.Parameters[i].StaticVariableType);
                    WriteText(" ");
                    WriteDeclarator(anonymousMethod.Parameters[i].Name);
                }
                WriteOperator(")");
                OpenBlock();
                WriteStatements(anonymousMethod.Body);
                // "}" is closed in line so that the rest of the enclosing expression, such as ")"
                // or ";", follows on the same line.
                CloseBlockInLine();
            }
            else if (expression is MethodReferenceExpression)
            {
                // A method group is its bare name, referring to the method.
                var method = ((MethodReferenceExpression)expression).Method;
                this.Writer.WriteMemberReference(method, method.Name);
            }
            else if (expression is TypeReferenceExpression)
            {
                // A type reference is written as typeof.
                WriteKeyword("typeof");
                WriteOperator("(");
                WriteType(((TypeReferenceExpression)expression).Type);
                WriteOperator(")");
            }
            else if (expression is AssignmentExpression)
            {
                var assignment = (AssignmentExpression)expression;
                // The target is written at Unary and the value at the loosest level, as in an
                // assignment statement.
                WriteExpression(assignment.Left, Unary);
                WriteOperator(" = ");
                WriteExpression(assignment.Right);
            }
            else if (expression is SizeofExpression)
            {
                // The sizeof type may be unresolved, so it goes through WriteTypeReference.
                WriteKeyword("sizeof");
                WriteOperator("(");
                WriteTypeReference(((SizeofExpression)expression).Type);
                WriteOperator(")");
            }
            else if (expression is IndirectExpression)
            {
                // A dereference is "*" followed by the address at Unary.
                WriteOperator("*");
                WriteExpression(((IndirectExpression)expression).Address, Unary);
            }
            else if (expression is LocalAllocExpression)
            {
                // A local allocation is always written as stackalloc of byte with the size in
                // brackets.
                WriteKeywordWithTrailingSpace("stackalloc");
                WriteKeyword("byte");
                WriteOperator("[");
                WriteExpression(((LocalAllocExpression)expression).Size);
                WriteOperator("]");
            }
            else if (expression is QueryExpressionBase)
                WriteQuery((QueryExpressionBase)expression);
            else
                WriteText(expression.ToString());
        }

        /// <summary>
        /// A resolved type is written like any other type; an unresolved one only as plain text of
        /// its name.
        /// </summary>
        private void WriteTypeReference(TypeReference typeReference)
        {
            var bound = typeReference as BoundTypeReference;
            if (bound != null)
                WriteType(bound.BoundType);
            else
                WriteText(typeReference.TypeName);
        }

        /// <summary>
        /// The delimiters come from the caller, such as "(" and ")", "[" and "]", or " { " and "
        /// }"; each argument is written at the loosest level, so none gets parentheses.
        /// </summary>
        private void WriteArguments(IList<Expression> arguments, string open, string close)
        {
            WriteOperator(open);
            for (var i = 0; i < arguments.Count; i++)
            {
                if (i > 0)
                    WriteOperator(", ");
                WriteExpression(arguments[i]);
            }
            WriteOperator(close);
        }

        /// <summary>
        /// Writes "instance." or, for a static member, "DeclaringType.".
        /// </summary>
        private void WriteMemberAccess(Expression instance, Type declaringType)
        {
            // A static member is qualified by its declaring type; an instance is written at
            // Primary, so (a + b).ToString() keeps its parentheses.
            if (instance == null)
                WriteType(declaringType);
            else
                WriteExpression(instance, Primary);
            WriteOperator(".");
        }

        private void WriteConstant(object value)
        {
            // Null and the two booleans are keywords, not literals.
            if (value == null)
                WriteKeyword("null");
            else if (value is bool)
                WriteKeyword((bool)value ? "true" : "false");
            else if (value is string)
                this.Writer.WriteText("\"" + EscapeString((string)value) + "\"", CodeTextType.Literal);
            else if (value is char)
                this.Writer.WriteText("'" + EscapeCharacter((char)value, '\'') + "'", CodeTextType.Literal);
            else if (value is float)
                this.Writer.WriteText(((float)value).ToString("R", CultureInfo.InvariantCulture) + "F", CodeTextType.Literal);
            else if (value is double)
            {
                // ".0" is added only when the text has no dot, exponent or letters of the named
                // values, so 1 gives "1.0" while "1E+20" stays as it is.
                var text = ((double)value).ToString("R", CultureInfo.InvariantCulture);
                this.Writer.WriteText(text.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? text + ".0" : text, CodeTextType.Literal);
            }
            else if (value is decimal || value is long || value is uint || value is ulong)
            {
                // Decimal takes M, long L, uint U and ulong UL, for example 5L; int, short, byte
                // and the other formattable values below take no suffix.
                var suffix = value is decimal ? "M" : value is long ? "L" : value is uint ? "U" : "UL";
                this.Writer.WriteText(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) + suffix, CodeTextType.Literal);
            }
            else if (value is IFormattable)
                this.Writer.WriteText(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture), CodeTextType.Literal);
            else
                WriteText(value.ToString());
        }

        /// <summary>
        /// An enum constant as its member, or as a cast of the number when no member has the
        /// value.
        /// </summary>
        private void WriteEnumConstant(EnumConstantExpression constant)
        {
            // The value and every member value are compared as Int64.
            var value = System.Convert.ToInt64(constant.Value, CultureInfo.InvariantCulture);
            // When several members share the value, the first one returned by reflection is used.
            var member = constant.EnumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(field => System.Convert.ToInt64(field.GetRawConstantValue(), CultureInfo.InvariantCulture) == value);
            if (member != null)
            {
                // A member is written as "EnumType.Member".
                WriteMemberAccess(null, constant.EnumType);
                this.Writer.WriteMemberReference(member, member.Name);
            }
            else
            {
                // With no member of that value, for example a combination of flags, the number is
                // cast to the enum type.
                WriteOperator("(");
                WriteType(constant.EnumType);
                WriteOperator(")");
                WriteConstant(constant.Value);
            }
        }

        /// <summary>
        /// A method call, with the instance as the function's instance or the first argument;
        /// property and indexer accessors are written as the property or indexer.
        /// </summary>
        private void WriteCall(BoundFunctionCallExpression call)
        {
            // A bound function other than a method call falls back to its ToString text.
            var function = call.BoundFunction as BoundMethodCallFunction;
            if (function == null)
            {
                WriteText(call.ToString());
                return;
            }

            var method = function.Method;
            // The instance is the function's own instance, or for an instance method without one
            // the first argument; a static method has none.
            var instance = function.Instance ?? (method.IsStatic ? null : call.Arguments[0]);
            // When the first argument served as the instance it is skipped, so it is not written
            // again as an argument.
            var arguments = call.Arguments.Skip(function.Instance == null && !method.IsStatic ? 1 : 0).ToList();
            // Only special-name methods are looked up as accessors of a property.
            var property = method.IsSpecialName ? method.Property() : null;

            // For an indexer setter the last argument is the value, so x[i] = v is written as
            // "x[i] = v"; a getter writes only "x[i]".
            if (property != null && property.GetIndexParameters().Length > 0)
            {
                var isSetter = IsSetter(method);
                WriteExpression(instance, Primary);
                WriteArguments(isSetter ? arguments.Take(arguments.Count - 1).ToList() : arguments, "[", "]");
                if (isSetter)
                {
                    WriteOperator(" = ");
                    WriteExpression(arguments.Last());
                }
            }
            else if (property != null)
            {
                // A property is "x.P", or "x.P = v" for a setter whose only argument is the value.
                WriteMemberAccess(instance, method.DeclaringType);
                this.Writer.WriteMemberReference(property, property.Name);
                if (IsSetter(method))
                {
                    WriteOperator(" = ");
                    WriteExpression(arguments[0]);
                }
            }
            else
            {
                // Any other method is "x.M" or "Type.M", with type arguments when generic, then
                // its arguments.
                WriteMemberAccess(instance, method.DeclaringType);
                this.Writer.WriteMemberReference(method, method.Name);
                if (method.IsGenericMethod)
                {
                    var typeArguments = method.GetGenericArguments();
                    WriteOperator("<");
                    for (var i = 0; i < typeArguments.Length; i++)
                    {
                        if (i > 0)
                            WriteOperator(", ");
                        WriteType(typeArguments[i]);
                    }
                    WriteOperator(">");
                }
                WriteArguments(arguments, "(", ")");
            }
        }

        /// <summary>
        /// new T(arguments); a delegate made from a method is written with the method group,
        /// qualified by its target.
        /// </summary>
        private void WriteConstruction(BoundConstructorExpression construction)
        {
            // The declaring type of the constructor is the constructed type.
            WriteKeywordWithTrailingSpace("new");
            WriteType(construction.Constructor.DeclaringType);
            // Exactly two arguments with a method reference first are read as a delegate
            // construction; for example a target and a method give "new Handler(target.Method)".
            var methodReference = construction.Arguments.Count == 2 ? construction.Arguments[0] as MethodReferenceExpression : null;
            if (methodReference != null)
            {
                WriteOperator("(");
                var target = construction.Arguments[1];
                // A null target means a static method, which is then qualified by its declaring
                // type.
                WriteMemberAccess(target is NullConstantExpression ? null : target, methodReference.Method.DeclaringType);
                this.Writer.WriteMemberReference(methodReference.Method, methodReference.Method.Name);
                WriteOperator(")");
            }
            else
            {
                // Any other construction writes its arguments as a normal call.
                WriteArguments(construction.Arguments, "(", ")");
            }
        }

        private void WriteObjectInitializer(ObjectInitializerExpression initializer)
        {
            // The new object is written at Primary, then the member assignments in braces on the
            // same line.
            WriteExpression(initializer.NewObject, Primary);
            WriteOperator(" { ");
            for (var i = 0; i < initializer.Initializers.Count; i++)
            {
                var memberInitializer = initializer.Initializers[i];
                if (i > 0)
                    WriteOperator(", ");
                // Each member name is a reference to the member.
                this.Writer.WriteMemberReference(memberInitializer.Member, memberInitializer.Member.Name);
                WriteOperator(" = ");
                WriteExpression(memberInitializer.Value);
            }
            WriteOperator(" }");
        }

        /// <summary>
        /// from x in source, the clauses in order, and select.
        /// </summary>
        private void WriteQuery(QueryExpressionBase query)
        {
            // The clauses are written by recursion through their sources, so the from clause at
            // the root comes out first.
            WriteQueryClause(query.Source);
            WriteText(" ");
            WriteKeywordWithTrailingSpace("select");
            // A projected query selects its selector, any other selects its range variable by
            // name.
            var projected = query as ProjectedQueryExpression;
            if (projected != null)
                WriteExpression(projected.Selector);
            else
                WriteText(((QueryExpression)query).RangeVariable.Name);
        }

        private void WriteQueryClause(QueryClause clause)
        {
            var from = clause as FromClause;
            var where = clause as WhereClause;
            var selectMany = clause as SelectManyClause;
            var orderBy = clause as OrderByClause;

            // A clause of any other kind writes nothing.
            if (from != null)
            {
                WriteKeywordWithTrailingSpace("from");
                WriteDeclarator(from.RangeVariable.Name);
                WriteText(" ");
                WriteKeywordWithTrailingSpace("in");
                // The source is written at Conditional, so an assignment, lambda or nested query
                // there gets parentheses.
                WriteExpression(from.Source, Conditional);
            }
            else if (where != null)
            {
                // Each clause writes its source first, then itself on the same line.
                WriteQueryClause(where.Source);
                WriteText(" ");
                WriteKeywordWithTrailingSpace("where");
                WriteExpression(where.Condition);
            }
            else if (selectMany != null)
            {
                WriteQueryClause(selectMany.Source);
                WriteText(" ");
                WriteKeywordWithTrailingSpace("from");
                WriteDeclarator(selectMany.RangeVariable.Name);
                WriteText(" ");
                WriteKeywordWithTrailingSpace("in");
                // A SelectManyClause is written as a second from clause with its own range
                // variable.
                WriteExpression(selectMany.Collection, Conditional);
            }
            else if (orderBy != null)
            {
                WriteQueryClause(orderBy.Source);
                WriteText(" ");
                WriteKeywordWithTrailingSpace("orderby");
                WriteExpression(orderBy.Key);
                // Only descending order is written; ascending is left implicit.
                if (orderBy.Direction == ListSortDirection.Descending)
                {
                    WriteText(" ");
                    WriteKeyword("descending");
                }
            }
        }

        #endregion
    }
}
