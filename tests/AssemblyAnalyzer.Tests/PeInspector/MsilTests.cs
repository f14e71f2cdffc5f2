using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using AssemblyAnalyzer.Tests.Mirror;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection;
using Melravik.PeInspector.Reflection.Disassembly;
using Xunit;

namespace AssemblyAnalyzer.Tests.PeInspector
{
    /// <summary>
    /// Reads the MSIL of the samples in MsilSamples.cs, loaded from this test assembly through
    /// MirrorLoadContext, and writes it as the MSIL view does.
    /// </summary>
    public class MsilTests
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// One context is shared by all tests, and it resolves references from the core library's
        /// folder.
        /// </summary>
        private static readonly MirrorLoadContext Context = new MirrorLoadContext(Path.GetDirectoryName(typeof(object).Assembly.Location));

        /// <summary>
        /// Each call asks the shared context to load the test assembly file from the output folder,
        /// then finds the type by its full name.
        /// </summary>
        private static Type Mirrored(Type type) => Context.LoadAssemblyFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(MsilTests).Assembly.Location))).GetType(type.FullName);

        private static MethodBase Sample(string name) => Mirrored(typeof(MsilSamples)).GetMethod(name, Declared);

        /// <summary>
        /// The text of the member's declaration, one trimmed line per element.
        /// </summary>
        private static string[] Msil(MemberInfo member)
        {
            var text = new StringWriter();
            new MsilDocumentBuilder(new TextCodeWriter(text), member, null).WriteMemberDeclaration(member);
            // Splitting on '\n' and trimming drops indentation and any trailing '\r', so the
            // asserts compare bare text.
            return text.ToString().Split('\n').Select(line => line.Trim()).ToArray();
        }

        /// <summary>
        /// The instruction at the label that ends <paramref name="line"/>, without its label.
        /// </summary>
        private static string Target(string[] msil, string line) => msil.Single(l => l.StartsWith(line.Substring(line.LastIndexOf("L_")) + ": ")).Substring(8);

        [Fact]
        public void BranchesGoToLabelledInstructions()
        {
            var msil = Msil(Sample("Max"));

            // Parameters follow on later lines, so the first line ends at the open parenthesis.
            Assert.Equal("public hidebysig static default int32 Max (", msil[0].Substring(".method ".Length));
            // The label that ends the brfalse.s line, for example L_000c, selects the line that
            // starts with "L_000c: ". Dropping its first 8 characters leaves "ldarg.1", the load
            // of b.
            Assert.Equal("ldarg.1", Target(msil, msil.Single(l => l.Contains(": brfalse.s L_"))));
            // Every short unconditional branch in Max lands on the same ldloc.1 instruction.
            Assert.All(msil.Where(l => l.Contains(": br.s L_")), l => Assert.Equal("ldloc.1", Target(msil, l)));
        }

        [Fact]
        public void SwitchListsItsCaseLabels()
        {
            var msil = Msil(Sample("Name"));
            // In a line such as "switch (L_0010, L_0018, L_0020)", the text between the
            // parentheses is split on ", " into labels.
            var targets = msil.Single(l => l.Contains(": switch (")).Split('(', ')')[1].Split(new[] { ", " }, StringSplitOptions.None);

            // The table lists only cases 0 to 2, in order. The default case is not a table entry.
            Assert.Equal(new[] { "ldstr \"zero\"", "ldstr \"one\"", "ldstr \"two\"" }, targets.Select(t => Target(msil, t)));
        }

        [Fact]
        public void TryCatchAndFinallyLeaveToTheReturn()
        {
            var msil = Msil(Sample("Parse"));

            // A call is written with the declaring type as a keyword and the method's name,
            // without its signature.
            Assert.Contains(msil, l => l.EndsWith(": call int32::Parse"));
            // Both the try block and the catch block leave to the same ldloc.0 that loads the
            // return value.
            Assert.Equal(new[] { "ldloc.0", "ldloc.0" }, msil.Where(l => l.Contains(": leave.s L_")).Select(l => Target(msil, l)));
            Assert.Contains(msil, l => l.EndsWith(": endfinally"));
        }

        [Fact]
        public void CallsFieldsStringsAndLocalsAreNamed()
        {
            var msil = Msil(Sample("Add"));
            var first = Msil(Sample("First"));

            Assert.Contains(".locals init (", msil);
            Assert.Contains("[0] int32", msil);
            Assert.Contains(msil, l => l.EndsWith(": ldstr \"item\""));
            Assert.Contains(Msil(Sample("Quote")), l => l.EndsWith(": ldstr \"say \\\"hi\\\"\\n\""));
            // The generic instance is written with its type argument, as class System.String.
            Assert.Contains(msil, l => l.EndsWith(": callvirt System.Collections.Generic.List`1<class System.String>::Add"));
            // A field operand is prefixed with class and qualified by its full declaring type.
            Assert.Contains(msil, l => l.EndsWith(": stfld class AssemblyAnalyzer.Tests.PeInspector.MsilSamples::_count"));
            // A generic method shows !!0 as its return type, and its parameter goes on the next
            // line.
            Assert.Equal(new[] { "public hidebysig static default !!0 First<T> (", "T[] items" }, new[] { first[0].Substring(".method ".Length), first[1] });
            Assert.Contains(first, l => l.EndsWith(": ldelem !!0"));
        }

        [Fact]
        public void TypeDeclarationListsItsMembers()
        {
            // Passing the mirrored type makes the builder write a whole class declaration.
            var msil = Msil(Mirrored(typeof(MsilShape)));

            // The header lists the base type and the interface on lines of their own, before the
            // opening brace.
            Assert.Equal(new[] { ".class public auto ansi beforefieldinit AssemblyAnalyzer.Tests.PeInspector.MsilShape", "extends object", "implements System.IDisposable", "{" }, msil.Take(4));
            Assert.Contains(".method public final hidebysig virtual newslot instance default void Dispose () cil managed", msil);
            Assert.Contains(".field public int32 Size", msil);
            Assert.Contains(".property instance default int32 Length ()", msil);
            Assert.Contains(".get instance default int32 get_Length ()", msil);
            Assert.Contains(".event class System.EventHandler Changed", msil);
            // An event writes its add accessor as .addon, and a property writes its getter as
            // .get.
            Assert.Contains(".addon instance default void add_Changed (", msil);
        }

        [Fact]
        public void ExplicitLayoutFieldsShowTheirOffset()
        {
            // The same offset text is expected from the mirrored field and from the runtime's own
            // FieldInfo.
            Assert.Equal(".field [8] public float64 Other", Msil(Mirrored(typeof(SampleUnion)).GetField("Other"))[0]);
            Assert.Equal(".field [8] public float64 Other", Msil(typeof(SampleUnion).GetField("Other"))[0]);
        }

        [Theory]
        [InlineData("Max", "brfalse.s")]
        [InlineData("Far", "brfalse")]
        public void ShortAndLongBranchesTargetInstructionStarts(string name, string opCode)
        {
            // The theory runs once on a method with a short branch and once on a method with a
            // long branch.
            var instructions = MsilDecompiler.GetMsilInstructions(Sample(name)).ToList();
            var branch = instructions.Single(i => i.OpCode.Name == opCode);

            // Each instruction's NextOffset equals the next instruction's Offset, so the decoded
            // instructions leave no gaps and no overlaps.
            Assert.Equal(instructions.Skip(1).Select(i => i.Offset), instructions.Select(i => i.NextOffset).Take(instructions.Count - 1));
            // The last instruction ends exactly at the length of the method's IL bytes.
            Assert.Equal(Sample(name).GetMethodBody().GetILAsByteArray().Length, instructions.Last().NextOffset);
            // The branch operand points forward to the start of a decoded instruction.
            Assert.Contains(instructions, i => i.Offset == ((MsilBranchTarget)branch.Operand).TargetOffset && i.Offset > branch.Offset);
        }

        [Fact]
        public void ShortVariableOperandsAreBytes()
        {
            // The operand of starg.s is kept as a byte, here 0 for the text argument.
            Assert.Equal((byte)0, MsilDecompiler.GetMsilInstructions(Sample("Far")).First(i => i.OpCode == OpCodes.Starg_S).Operand);
        }

        [Fact]
        public void AbstractAndExternMethodsHaveNoBodyButEmptyOnesDo()
        {
            // An empty method still has a body, which ends in ret.
            Assert.True(MsilDecompiler.HasMethodBody(Sample("Empty")));
            Assert.Equal("ret", MsilDecompiler.GetMsilInstructions(Sample("Empty")).Last().OpCode.Name);
            Assert.False(MsilDecompiler.HasMethodBody(Sample("Nothing")));
            Assert.False(MsilDecompiler.HasMethodBody(Sample("GetTickCount")));
            // An abstract method is written as one line, with no body block.
            Assert.Equal(new[] { ".method public hidebysig virtual newslot abstract instance default void Nothing () cil managed" }, Msil(Sample("Nothing")));
            // The P/Invoke declaration carries pinvokeimpl and the cdecl calling convention.
            Assert.Equal(".method public hidebysig static pinvokeimpl() unmanaged cdecl int32 GetTickCount () cil managed", Msil(Sample("GetTickCount"))[0]);
        }
    }
}
