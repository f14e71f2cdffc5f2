/*
 * Reads this test assembly's file through a shared MirrorLoadContext and checks each kind of
 * metadata against System.Reflection. The Describe, Show and Signature helpers turn types and
 * members from both worlds into strings, since mirror and runtime objects cannot be compared
 * directly; Sorted puts both lists in one order wherever the test does not rely on listing order.
 * CallTokens pulls call targets out of IL so that the same tokens can be resolved on both sides.
 * The later tests cover reference resolution from folders and the errors for missing files, native
 * images and unresolvable references.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Melravik.Mirror.CliMetadata;
using Xunit;
using MethodSemanticsAttributes = Melravik.Mirror.CliMetadata.MethodSemanticsAttributes;

namespace AssemblyAnalyzer.Tests.Mirror
{
    /// <summary>
    /// Reads this test assembly through MirrorLoadContext and compares what it finds with
    /// System.Reflection on the same file (the samples are in ReflectionSamples.cs).
    /// </summary>
    public class ReflectionTests
    {
        /// <summary>
        /// Every member declared by the type itself, public or not, instance or static, with
        /// nothing inherited.
        /// </summary>
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// The folder holding the core library, where the context looks for framework assemblies.
        /// </summary>
        private static readonly string RuntimeFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
        /// <summary>
        /// The test assembly's file name taken from the loaded assembly and placed in the base
        /// directory.
        /// </summary>
        private static readonly string TestAssemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(ReflectionTests).Assembly.Location));
        private static readonly MirrorLoadContext Context = new MirrorLoadContext(RuntimeFolder);
        private static readonly Assembly Runtime = typeof(ReflectionTests).Assembly;
        /// <summary>
        /// Calls LoadAssemblyFile on each access.
        /// </summary>
        private static Assembly Mirror => Context.LoadAssemblyFile(TestAssemblyPath);

        /// <summary>
        /// Looks up by full name; a generic definition's full name such as Sample`2 works, which is
        /// why constructed types are first turned back into definitions.
        /// </summary>
        private static Type Mirrored(Type type) => Mirror.GetType(type.FullName);

        /// <summary>
        /// Namespace, name and generic arguments, written the same way for both worlds.
        /// </summary>
        private static string Show(Type type) => type == null ? "-" : type.IsGenericParameter ? type.Name
            : type.Namespace + "." + type.Name + (type.IsGenericType ? "<" + string.Join(",", type.GetGenericArguments().Select(Show)) + ">" : "");

        /// <summary>
        /// Ordinal order does not depend on culture.
        /// </summary>
        private static IEnumerable<string> Sorted(IEnumerable<string> items) => items.OrderBy(s => s, StringComparer.Ordinal);

        /// <summary>
        /// The tokens of the calls (call 0x28, callvirt 0x6F) to member references in a method body.
        /// </summary>
        private static int[] CallTokens(MethodBase method)
        {
            var il = method.GetMethodBody().GetILAsByteArray();
            // A call's operand is a four-byte little-endian token after the opcode, whose top
            // byte, at i + 4, is the table number; 0x0A is the member reference table. Bytes 28 05
            // 00 00 0A give token 0x0A000005.
            return Enumerable.Range(0, il.Length - 4).Where(i => (il[i] == 0x28 || il[i] == 0x6F) && il[i + 4] == 0x0A).Select(i => BitConverter.ToInt32(il, i + 1)).ToArray();
        }

        [Fact]
        public void TypesHaveTheNamesAndKindsOfReflection()
        {
            // Name, namespace, attributes, kind flags and declaring type; every type in the
            // assembly must agree once both lists are sorted.
            string Describe(Type t) => string.Join(" ", t.FullName, t.Namespace, t.Attributes, t.IsValueType, t.IsEnum, t.IsGenericTypeDefinition, t.DeclaringType?.FullName);

            Assert.Equal(Sorted(Runtime.GetTypes().Select(Describe)), Sorted(Mirror.GetTypes().Select(Describe)));
        }

        [Theory]
        [InlineData(typeof(Sample<,>))]
        [InlineData(typeof(Sample<int, object>))]
        [InlineData(typeof(Sample<,>.Nested))]
        [InlineData(typeof(SampleUnion))]
        public void BaseTypesAndInterfacesMatchReflection(Type type)
        {
            // The generic arguments of a constructed type are replaced by the context's own types,
            // since runtime types cannot be used in a mirror construction.
            var mirrored = Mirrored(type.IsConstructedGenericType ? type.GetGenericTypeDefinition() : type);
            if (type.IsConstructedGenericType)
                mirrored = mirrored.MakeGenericType(type.GetGenericArguments().Select(a => Context.GetType(a.FullName)).ToArray());

            Assert.Equal(type.FullName, mirrored.FullName);
            Assert.Equal(Show(type.BaseType), Show(mirrored.BaseType));
            Assert.Equal(Sorted(type.GetInterfaces().Select(Show)), Sorted(mirrored.GetInterfaces().Select(Show)));
        }

        [Fact]
        public void GenericParametersAndMethodsMatchReflection()
        {
            // Name, position, variance and constraint flags, declaring method (empty for a type's
            // parameters) and constraints.
            string Describe(Type p) => $"{p.Name} {p.GenericParameterPosition} {p.GenericParameterAttributes} {p.DeclaringMethod?.Name} {string.Join(",", p.GetGenericParameterConstraints().Select(Show))}";
            string Signature(MethodInfo m) => Show(m.ReturnType) + " " + m.Name + "(" + string.Join(",", m.GetParameters().Select(p => Show(p.ParameterType))) + ")";
            var method = typeof(Sample<,>).GetMethod("Convert");
            var mirrored = Mirrored(typeof(Sample<,>)).GetMethod("Convert");

            Assert.Equal(typeof(Sample<,>).GetGenericArguments().Select(Describe), Mirrored(typeof(Sample<,>)).GetGenericArguments().Select(Describe));
            Assert.True(mirrored.IsGenericMethodDefinition);
            Assert.Equal(method.GetGenericArguments().Select(Describe), mirrored.GetGenericArguments().Select(Describe));
            Assert.Equal(Signature(method), Signature(mirrored));
            // The context's own Int32 takes the place of typeof(int) when constructing the mirror
            // method.
            Assert.Equal(Signature(method.MakeGenericMethod(typeof(int))), Signature(mirrored.MakeGenericMethod(Context.GetType(TypeCode.Int32))));
        }

        [Fact]
        public void FieldsHaveTheirConstantsAndData()
        {
            // Literal fields add their raw constant, written as "null" when it is null.
            string Describe(FieldInfo f) => $"{f.Name} {Show(f.FieldType)} {f.Attributes} {(f.IsLiteral ? f.GetRawConstantValue() ?? "null" : "")}";
            var mirrored = Mirrored(typeof(Sample<,>));

            Assert.Equal(Sorted(typeof(Sample<,>).GetFields(Declared).Select(Describe)), Sorted(mirrored.GetFields(Declared).Select(Describe)));
            // NonSerialized is carried in the field's flags rather than as an attribute row, yet
            // IsDefined must still report it.
            Assert.True(mirrored.GetField("Key").IsDefined(typeof(NonSerializedAttribute), false));

            // The static constructor fills Table from the data of the field that ldtoken names.
            var cctor = mirrored.TypeInitializer;
            var il = cctor.GetMethodBody().GetILAsByteArray();
            // 0xD0 is the ldtoken opcode; the four bytes after its first occurrence are the field
            // token, resolved through the module.
            var field = (IMirrorFieldInfo)cctor.Module.ResolveField(BitConverter.ToInt32(il, Array.IndexOf(il, (byte)0xD0) + 1));
            // The ints 1 to 8, each as four little-endian bytes, so 32 bytes in all.
            Assert.Equal(Enumerable.Range(1, 8).SelectMany(BitConverter.GetBytes), field.GetRawData());

            var union = Mirrored(typeof(SampleUnion));
            // FieldOffset lives in the field layout table, so the mirror must build its attribute
            // data from that.
            var offsets = union.GetFields(Declared).Select(f => f.GetCustomAttributesData().Single(a => a.Constructor.DeclaringType == typeof(FieldOffsetAttribute)));
            Assert.Equal(new[] { 0, 0, 8 }, offsets.Select(a => (int)a.ConstructorArguments[0].Value));
            var layout = typeof(SampleUnion).StructLayoutAttribute;
            // Layout kind, size and packing must match as one tuple.
            Assert.Equal((layout.Value, layout.Size, layout.Pack), (union.StructLayoutAttribute.Value, union.StructLayoutAttribute.Size, union.StructLayoutAttribute.Pack));
        }

        [Fact]
        public void PropertiesAndEventsHaveTheirAccessors()
        {
            // Accessors are found even when not public, and the index parameter count tells
            // indexers from plain properties.
            string DescribeProperty(PropertyInfo p) => $"{p.Name} {Show(p.PropertyType)} {p.GetGetMethod(true)?.Name} {p.GetSetMethod(true)?.Name} {p.GetIndexParameters().Length}";
            string DescribeEvent(EventInfo e) => $"{e.Name} {Show(e.EventHandlerType)} {e.GetAddMethod(true).Name} {e.GetRemoveMethod(true).Name}";
            var mirrored = Mirrored(typeof(Sample<,>));

            Assert.Equal(Sorted(typeof(Sample<,>).GetProperties(Declared).Select(DescribeProperty)), Sorted(mirrored.GetProperties(Declared).Select(DescribeProperty)));
            Assert.Equal(Sorted(typeof(Sample<,>).GetEvents(Declared).Select(DescribeEvent)), Sorted(mirrored.GetEvents(Declared).Select(DescribeEvent)));
            var getter = (IMirrorMethodInfo)mirrored.GetProperty("Value").GetGetMethod(true);
            // A getter knows both its semantics and the property it belongs to.
            Assert.Equal(MethodSemanticsAttributes.Getter, getter.Semantics);
            Assert.Equal("Value", getter.Property.Name);

            // Overloaded indexers are told apart by their index types.
            var collection = Context.LoadAssembly(typeof(Uri).Assembly.GetName()).GetType("System.Collections.Specialized.NameValueCollection");
            foreach (var index in new[] { typeof(int), typeof(string) })
                Assert.Equal(index.FullName, collection.GetProperty("Item", new[] { index }).GetIndexParameters().Single().ParameterType.FullName);
        }

        [Fact]
        public void CustomAttributesHaveTheirArguments()
        {
            // Arrays are written in brackets, Type arguments as typeof, and enum values as Int64
            // so that a boxed enum and a plain integer read alike; invariant culture keeps numbers
            // the same everywhere.
            string Format(CustomAttributeTypedArgument a) => a.Value is IEnumerable<CustomAttributeTypedArgument> items ? "[" + string.Join(",", items.Select(Format)) + "]"
                : a.Value is Type t ? "typeof " + Show(t) : Show(a.ArgumentType) + ":" + Convert.ToString(a.Value is Enum ? Convert.ToInt64(a.Value) : a.Value, CultureInfo.InvariantCulture);
            string Describe(CustomAttributeData a) => a.Constructor.DeclaringType.FullName + "(" + string.Join(", ", a.ConstructorArguments.Select(Format)) + ") "
                + string.Join(", ", a.NamedArguments.Select(n => n.MemberName + "=" + Format(n.TypedValue)));
            var mirrored = Mirrored(typeof(Sample<,>));

            // Compared in listed order, not sorted.
            Assert.Equal(CustomAttributeData.GetCustomAttributes(typeof(Sample<,>)).Select(Describe), mirrored.GetCustomAttributesData().Select(Describe));
            Assert.True(mirrored.IsDefined(typeof(SampleAttribute), false));
            Assert.False(mirrored.IsDefined(typeof(ObsoleteAttribute), false));

            // Reflected, the data makes the attribute, with its array arguments as arrays.
            var attribute = (SampleAttribute)mirrored.GetCustomAttributesData().First(a => a.Constructor.DeclaringType.FullName == typeof(SampleAttribute).FullName).Reflect(typeof(SampleAttribute));
            Assert.Equal(("n", 3), (attribute.Name, attribute.Values.Length));
            Assert.Equal(new[] { SampleKind.Last }, attribute.Kinds);
        }

        [Fact]
        public void MethodBodiesHaveTheirCodeLocalsAndHandlers()
        {
            string DescribeLocal(LocalVariableInfo l) => $"{l.LocalIndex} {Show(l.LocalType)} {l.IsPinned}";
            // Only a typed catch clause has a catch type, so other clause kinds show none.
            string DescribeClause(ExceptionHandlingClause c) => $"{c.Flags} {c.TryOffset} {c.TryLength} {c.HandlerOffset} {c.HandlerLength} {(c.Flags == ExceptionHandlingClauseOptions.Clause ? Show(c.CatchType) : "")}";
            var body = typeof(Sample<,>).GetMethod("Compute").GetMethodBody();
            var mirrored = Mirrored(typeof(Sample<,>)).GetMethod("Compute").GetMethodBody();

            // The IL must match byte for byte, along with stack size, local initialization and the
            // local signature token.
            Assert.Equal(body.GetILAsByteArray(), mirrored.GetILAsByteArray());
            Assert.Equal((body.MaxStackSize, body.InitLocals, body.LocalSignatureMetadataToken), (mirrored.MaxStackSize, mirrored.InitLocals, mirrored.LocalSignatureMetadataToken));
            Assert.Equal(body.LocalVariables.Select(DescribeLocal), mirrored.LocalVariables.Select(DescribeLocal));
            Assert.Equal(body.ExceptionHandlingClauses.Select(DescribeClause), mirrored.ExceptionHandlingClauses.Select(DescribeClause));

            // An internal call has no code in the image, neither IL nor native.
            var internalCall = Context.GetType(TypeCode.Object).GetMethods().First(m => m.GetMethodImplementationFlags().HasFlag(MethodImplAttributes.InternalCall));
            Assert.Null(internalCall.GetMethodBody());
            Assert.Null(((IMirrorMethodInfo)internalCall).GetNativeImplementation());
        }

        [Fact]
        public void CallsInMethodBodiesResolveWithTheirGenericContext()
        {
            string Resolve(MethodBase m, int token)
            {
                // The declaring type's and the method's own generic arguments are the context that
                // lets tokens to generic instances resolve.
                var target = m.Module.ResolveMethod(token, m.DeclaringType.GetGenericArguments(), m.GetGenericArguments());
                return Show(target.DeclaringType) + "." + target.Name;
            }
            foreach (var name in new[] { "CallList", "Convert" })
            {
                var method = typeof(Sample<,>).GetMethod(name);
                var mirrored = Mirrored(typeof(Sample<,>)).GetMethod(name);
                // The tokens come from the runtime IL; the bytes are the same file, so they hold
                // for the mirror too.
                var tokens = CallTokens(method);
                Assert.NotEmpty(tokens);
                Assert.Equal(tokens.Select(t => Resolve(method, t)), tokens.Select(t => Resolve(mirrored, t)));
            }

            // A reflected method matches a signature only if its return type does too.
            var toInt = (CliImplementedMethodInfo)Context.GetType(TypeCode.Decimal).GetMethods().Single(m => m.Name == "op_Explicit" && m.ReturnType.Name == "Int32");
            // Every explicit conversion from decimal shares the parameter list (decimal), so only
            // the return type can decide the match, and just the Int32 one must pass.
            var casts = typeof(decimal).GetMethods().Where(m => m.Name == "op_Explicit" && m.GetParameters()[0].ParameterType == typeof(decimal));
            Assert.Equal(new[] { "Int32" }, casts.Where(m => toInt.GetSignature().Matches(m, toInt.Module, null, null)).Select(m => m.ReturnType.Name));

            // A method of a generic instance keeps its instance when resolved again, after the
            // first result is gone.
            var add = CallTokens(typeof(Sample<,>).GetMethod("CallList"))[0];
            // Resolved twice with a collection before each, so the second result cannot rest on
            // the object the first one returned.
            for (int i = 0; i < 2; i++)
            {
                GC.Collect();
                Assert.Equal("System.Collections.Generic.List`1<System.Int32>", Show(Mirror.ManifestModule.ResolveMethod(add).DeclaringType));
            }
        }

        [Fact]
        public void ReferencedAssembliesResolveFromTheirFolders()
        {
            var mirrored = Mirrored(typeof(ReflectionTests)).GetMethod(nameof(ReferencedAssembliesResolveFromTheirFolders));
            // This method's only attribute is Fact, so its constructor's declaring type is the
            // mirror's FactAttribute.
            var fact = mirrored.GetCustomAttributesData().Single().Constructor.DeclaringType;

            Assert.Equal(Runtime.FullName, Mirror.FullName);
            Assert.Equal(Runtime.GetReferencedAssemblies().Select(n => n.FullName), Mirror.GetReferencedAssemblies().Select(n => n.FullName));
            Assert.Equal(typeof(FactAttribute).FullName, fact.FullName);
            // xunit.core resolves from the base directory beside the test assembly, while Fact's
            // base type comes from the folder of the core library.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xunit.core.dll"), fact.Assembly.Location);
            Assert.Equal(typeof(object).Assembly.Location, fact.BaseType.Assembly.Location);
            // Loading by name gives back the very assembly already loaded, and the context lists
            // it.
            Assert.Same(fact.Assembly, Context.LoadAssembly(typeof(FactAttribute).Assembly.GetName()));
            Assert.Contains(fact.Assembly, Context.GetLoadedAssemblies());
        }

        [Fact]
        public void MissingFilesAndReferencesAreReported()
        {
            // A separate context, so failed loads leave the shared Context untouched.
            var context = new MirrorLoadContext(RuntimeFolder);
            Assert.Throws<FileNotFoundException>(() => context.LoadAssemblyFile(Path.Combine(RuntimeFolder, "No.Such.Assembly.dll")));
            // A native image is not a managed assembly, so it is rejected as a bad image.
            Assert.Throws<BadImageFormatException>(() => context.LoadAssemblyFile(PeModuleTests.NativeSamplePath));
            Assert.Throws<FileNotFoundException>(() => context.LoadAssembly(new AssemblyName("No.Such.Assembly")));
            // Casting null to Assembly selects the overload that returns null instead of throwing.
            Assert.Null(context.LoadAssembly(new AssemblyName("No.Such.Assembly"), (Assembly)null));

            // A copy of this assembly alone in a folder: its references to xunit cannot be resolved,
            // and the attributes they name are left out.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            try
            {
                File.Copy(TestAssemblyPath, Path.Combine(folder.FullName, "Copy.dll"));
                var copy = context.LoadAssemblyFile(Path.Combine(folder.FullName, "Copy.dll"));
                // FindIndex counts from zero while assembly reference rows count from 1, hence the
                // + 1.
                var xunit = Array.FindIndex(copy.GetReferencedAssemblies(), n => n.Name == "xunit.core") + 1;
                Assert.Null(((IMirrorModuleInfo)copy.ManifestModule).ResolveAssemblyRef(xunit));
                var test = copy.GetType(typeof(ReflectionTests).FullName).GetMethod(nameof(MissingFilesAndReferencesAreReported));
                // Fact cannot be resolved without xunit, so its data is dropped and none remain.
                Assert.Empty(test.GetCustomAttributesData());
                // A call to a method of the missing assembly is still managed IL.
                var assertNull = CallTokens(typeof(ReflectionTests).GetMethod(nameof(MissingFilesAndReferencesAreReported))).First(t => Runtime.ManifestModule.ResolveMethod(t).Name == "Null");
                Assert.Equal(MethodImplAttributes.Managed, copy.ManifestModule.ResolveMethod(assertNull).GetMethodImplementationFlags());
            }
            finally
            {
                // Deletes the copy and folder recursively even when an assertion fails.
                folder.Delete(true);
            }
        }
    }
}
