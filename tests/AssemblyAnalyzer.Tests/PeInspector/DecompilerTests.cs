using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector;
using Melravik.PeInspector.Reflection;
using Melravik.PeInspector.Reflection.Disassembly;
using Xunit;

namespace AssemblyAnalyzer.Tests.PeInspector
{
    /// <summary>
    /// Decompiles the samples in DecompilerSamples.cs, loaded from this test assembly through
    /// MirrorLoadContext, and writes them as the C# view does.
    /// </summary>
    public class DecompilerTests
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private static readonly MirrorLoadContext Context = new MirrorLoadContext(Path.GetDirectoryName(typeof(object).Assembly.Location));

        private static Type Mirrored(Type type) => Context.LoadAssemblyFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(type.Assembly.Location))).GetType(type.FullName);

        private static MethodBase Sample(string name) => Mirrored(typeof(DecompilerSamples)).GetMethod(name, Declared);

        /// <summary>
        /// The member's C# declaration, its trimmed lines joined by spaces.
        /// </summary>
        private static string CSharp(MemberInfo member)
        {
            var text = new StringWriter();
            new CSharpDocumentBuilder(new TextCodeWriter(text), member, MsilDecompiler.Decompile).WriteMemberDeclaration(member);
            return String.Join(" ", text.ToString().Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }

        [Fact]
        public void ConditionsJoinWithAndAndOrIntoIfElse()
        {
            Assert.Equal("public static string Compare(int a, int b, string text) { if (a > b && text.Length > 0) { return \"both\"; } else if (a < b || text == null) { return \"either\"; } else { return \"neither\"; } }", CSharp(Sample("Compare")));
        }

        [Fact]
        public void ValuesOnBothBranchesMakeATernary()
        {
            Assert.Equal("public static int Larger(int a, int b) { return a <= b ? b : a; }", CSharp(Sample("Larger")));
        }

        /// <summary>
        /// a?.M() and a ?? throw test a copy (dup) of the value, which the way the branch takes
        /// still has.
        /// </summary>
        [Fact]
        public void NullTestOfACopyLeavesTheValueToTheOtherWay()
        {
            Assert.Contains("{ System.EventHandler $var0 = this.Changed; if ($var0 == null) { } else { $var0.Invoke(this, System.EventArgs.Empty); } }", CSharp(Mirrored(typeof(DecompilerFields)).GetMethod("Raise")));
            Assert.Contains("{ if (text == null) { throw new System.ArgumentNullException(\"text\"); } return text; }", CSharp(Sample("Required")));
        }

        /// <summary>
        /// a ?? b keeps the tested copy (dup) when the other value replaces it.
        /// </summary>
        [Fact]
        public void NullCoalescingIsATernary()
        {
            Assert.Contains("{ return a == null ? b : a; }", CSharp(Sample("Either")));
        }

        /// <summary>
        /// i++ as a value: the copy waiting on the stack keeps the value from before the store.
        /// </summary>
        [Fact]
        public void PostIncrementKeepsTheOldValue()
        {
            Assert.Contains("{ int $var0 = 0; int $var2 = $var0; $var0 = $var2 + 1; items[$var2] = 7; return $var0; }", CSharp(Sample("StoreAt")));
            Assert.Contains("{ int $var0 = n; n = $var0 + 1; return $var0; }", CSharp(Sample("Next")));
        }

        /// <summary>
        /// A local first set through its address by initobj is declared there.
        /// </summary>
        [Fact]
        public void InitobjDeclaresTheLocal()
        {
            Assert.Contains("{ DecompilerCell $var0 = new DecompilerCell(); $var0.Row = 3; return $var0; }", CSharp(Sample("First")));
        }

        /// <summary>
        /// A local first set by a constructor called on its address is declared there.
        /// </summary>
        [Fact]
        public void ConstructorOnALocalDeclaresTheLocal()
        {
            Assert.Contains("{ DecompilerCell $var0 = new DecompilerCell(row); return $var0.Row + $var0.Row; }", CSharp(Sample("Made")));
        }

        /// <summary>
        /// A new array kept on the stack (newarr; dup) whose element store can't fold into an
        /// initializer is held in a local, so that it is made once.
        /// </summary>
        [Fact]
        public void UnfoldedArrayIsHeldInALocal()
        {
            Assert.Contains("{ int[] $var0 = new int[count]; $var0[0] = 1; return $var0; }", CSharp(Mirrored(typeof(OptimizedDecompilerSamples)).GetMethod("Filled")));
        }

        /// <summary>
        /// A branch to a ret that two paths share returns the value waiting on the stack.
        /// </summary>
        [Fact]
        public void BranchToASharedRetReturnsTheWaitingValue()
        {
            Assert.Contains("{ if (!first) { if (b != null) { return b; } return c; } return a; }", CSharp(Mirrored(typeof(OptimizedDecompilerSamples)).GetMethod("Pick")));
        }

        /// <summary>
        /// A widening before arithmetic keeps its cast, so that the operation is done in the wider type.
        /// </summary>
        [Fact]
        public void WideningBeforeArithmeticKeepsItsCast()
        {
            Assert.Contains("{ return (long)a * (long)b; }", CSharp(Sample("Product")));
        }

        /// <summary>
        /// The list that the initializer fills (newobj; dup; ...) is made once.
        /// </summary>
        [Fact]
        public void DuplicatedValueIsHeldInALocal()
        {
            Assert.Contains("{ System.Collections.Generic.List<int> $var0 = new System.Collections.Generic.List<int>(); $var0.Add(n); $var0.Add(n + 1); return $var0; }", CSharp(Sample("Initialized")));
        }

        [Fact]
        public void BoxedZeroStaysZero()
        {
            Assert.Contains("{ return string.Format(\"{0} {1}\", 0, n); }", CSharp(Sample("Boxed")));
        }

        [Fact]
        public void BackwardBranchesMakeWhileDoAndForLoops()
        {
            Assert.Equal("public static int Loops(int n) { int $var0 = 0; while ($var0 < n) { $var0 = $var0 + 3; } do { $var0 = $var0 - 1; } while ($var0 > n); "
                + "int $var3 = 0; while ($var3 < n) { $var0 = $var0 + $var3; $var3 = $var3 + 1; } return $var0; }", CSharp(Sample("Loops")));
        }

        [Fact]
        public void EnumeratorLoopInTryFinallyIsForeach()
        {
            Assert.Contains("{ int $var0 = 0; foreach (int $var2 in items) { $var0 = $var0 + $var2; } return $var0; }", CSharp(Sample("SumList")));
        }

        /// <summary>
        /// Compilers lower foreach over an array to an index loop, which stays one.
        /// </summary>
        [Fact]
        public void ForeachOverAnArrayIsAnIndexLoop()
        {
            Assert.Contains("int[] $var1 = items; int $var2 = 0; while ($var2 < $var1.Length) { int $var3 = $var1[$var2]; $var0 = $var0 + $var3; $var2 = $var2 + 1; }", CSharp(Sample("SumArray")));
        }

        [Fact]
        public void DenseSwitchHasCasesAndDefault()
        {
            Assert.Contains("{ switch (n) { case 0: return \"zero\"; case 1: return \"one\"; case 2: return \"two\"; default: return \"many\"; } }", CSharp(Sample("Dense")));
        }

        /// <summary>
        /// The jump table starts at 10 (switch on n - 10) and its gap at 12 goes to the default.
        /// </summary>
        [Fact]
        public void SwitchWithAnOffsetKeepsItsCaseValues()
        {
            Assert.Contains("{ switch (n) { case 10: return \"ten\"; case 11: return \"eleven\"; case 13: return \"thirteen\"; default: return \"other\"; } }", CSharp(Sample("Sparse")));
        }

        [Fact]
        public void ProtectedRegionsMakeTryCatchFinally()
        {
            Assert.Contains("{ try { return int.Parse(text); } catch (System.FormatException) { return -1; } finally { System.Console.WriteLine(); } }", CSharp(Sample("Guarded")));
        }

        [Fact]
        public void CatchVariableStoredInALocalIsDeclared()
        {
            Assert.Contains("catch (System.FormatException ex) { System.Console.WriteLine(ex.Message); return 0; }", CSharp(Sample("Parsed")));
        }

        [Fact]
        public void UsingIsTryFinallyThatDisposes()
        {
            Assert.Contains("{ System.IO.StringReader $var0 = new System.IO.StringReader(text); try { return $var0.Read(); } finally { if ($var0 != null) { $var0.Dispose(); } } }", CSharp(Sample("Read")));
        }

        [Fact]
        public void ConstructorCallsItsBaseBeforeTheBody()
        {
            var type = CSharp(Mirrored(typeof(DecompilerSamples)));

            Assert.StartsWith("public class DecompilerSamples : DecompilerBase { private readonly int _size; public DecompilerSamples(int size) : base(size) { this._size = size * 2; }", type);
        }

        /// <summary>
        /// An array initializer's data is a field that InitializeArray copies into the new array.
        /// </summary>
        [Fact]
        public void ArrayDataIsWrittenAsItsField()
        {
            Assert.Matches(@"static DecompilerFields\(\) \{ int\[\] \$var0 = new int\[3\]; System\.Runtime\.CompilerServices\.RuntimeHelpers\.InitializeArray\(\$var0, <PrivateImplementationDetails>\.\w+\); DecompilerFields\.Primes = \$var0; \}", CSharp(Mirrored(typeof(DecompilerFields))));
        }

        [Fact]
        public void MultiDimensionalArrayAccessorsAreElements()
        {
            Assert.Contains("{ grid[0, 1] = 5; return grid[1, 2]; }", CSharp(Sample("Cell")));
        }

        [Fact]
        public void CachedLambdaIsWrittenInline()
        {
            Assert.Equal("public static System.Func<int, int> Doubler() { return x => x * 2; }", CSharp(Sample("Doubler")));
        }

        [Fact]
        public void CachedAnonymousDelegateKeepsItsStatements()
        {
            Assert.Contains("{ return delegate (int n) { if (n > 0) { return \"positive\"; } else { return \"other\"; } }; }", CSharp(Sample("Describe")));
        }

        [Fact]
        public void ExpressionTreeOperatorsMakeAQuery()
        {
            Assert.Contains("{ return from x in source where x > 10 select x * 2; }", CSharp(Sample("Query")));
            Assert.Contains("{ return from x in source from y in System.Linq.Enumerable.Range(0, x) select x + y; }", CSharp(Sample("QueryMany")));
        }

        [Fact]
        public void MetricsMeasureTheMethod()
        {
            var method = Sample("Loops");
            var metrics = MsilDecompiler.Decompile(method).Metrics;

            Assert.Equal(method.GetMethodBody().GetILAsByteArray().Length, metrics[Messages.IlSizeMetric]);
            Assert.Equal(method.GetMethodBody().LocalVariables.Count, metrics[Messages.LocalVariablesMetric]);
            Assert.Equal(4, metrics[Messages.CyclomaticComplexityMetric]);
        }

        [Fact]
        public void ArrayAccessorsAreDependencies()
        {
            var callees = new CodeMetricsViewModel(Sample("Cell")).MsilDependencyViewModels.Select(dependency => dependency.Dependency).OfType<MethodBase>();

            Assert.Equal(new[] { "Set", "Get" }, callees.Select(callee => callee.Name));
        }

        [Fact]
        public void MethodWithoutBodyIsDeclaredOnly()
        {
            var method = Mirrored(typeof(MsilSamples)).GetMethod("Nothing");

            Assert.Throws<ArgumentException>(() => MsilDecompiler.Decompile(method));
            Assert.Equal("public abstract void Nothing();", CSharp(method));
        }

        [Fact]
        public void UnsupportedInstructionIsReportedInTheView()
        {
            Assert.Throws<NotSupportedException>(() => MsilDecompiler.Decompile(Sample("RefValue")));
            Assert.Equal("public static int RefValue(int x) { // Decompilation failed: The instruction mkrefany at L_0003 cannot be decompiled. }", CSharp(Sample("RefValue")));
        }

        [Fact]
        public void EscapedStringsReadAsLiterals()
        {
            Assert.Equal("tab\\t\\\"quote\\\" \\\\ \\u0001", CSharpDocumentBuilder.EscapeString("tab\t\"quote\" \\ \u0001"));
        }
    }
}
