/*
 * These tests load this test assembly into a MirrorLoadContext whose reference folder is the core
 * library's folder, then ask DependencyGraphHelper and the dependency index for the calls,
 * callers, overrides, implementations, derived types, field readers and writers, references, root
 * types and resources of the samples. A shared Host, created lazily with its index filled, serves
 * most tests. The tests that need an empty index or a separate folder build their own Host. Sample
 * members are always looked up on the mirrored assembly by name, so the helper sees metadata views
 * and not the runtime types that the tests name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Melravik;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection;
using Melravik.PeInspector.Reflection.Disassembly;
using Xunit;

namespace AssemblyAnalyzer.Tests.PeInspector
{
    /// <summary>
    /// Follows the dependencies of the samples in DependencySamples.cs, loaded from this test
    /// assembly through MirrorLoadContext, as the Graphs tab does: through DependencyGraphHelper
    /// over an index of this assembly.
    /// </summary>
    public class DependencyTests
    {
        /// <summary>
        /// DeclaredOnly keeps members inherited from a base out of the lookup, and NonPublic
        /// reaches the private Twice and the protected field count.
        /// </summary>
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// One indexed host, built on first use, is shared by every test in the class, so the test
        /// assembly is loaded and indexed only once.
        /// </summary>
        private static readonly Lazy<Host> IndexedHost = new Lazy<Host>(() => new Host(true));

        /// <summary>
        /// Each access makes a new helper, but every helper works over the same shared host and
        /// index.
        /// </summary>
        private static DependencyGraphHelper Helper => new DependencyGraphHelper(IndexedHost.Value);

        /// <summary>
        /// Maps a runtime type to the type of the same full name in the mirrored assembly.
        /// </summary>
        private static Type Mirrored(Type type) => IndexedHost.Value.Assembly.GetType(type.FullName);

        /// <summary>
        /// Looks for a method first and falls back to a field of that name, which is how "count"
        /// resolves. The cast gives both sides of ?? the common type MemberInfo.
        /// </summary>
        private static MemberInfo Sample(Type type, string name) => (MemberInfo)Mirrored(type).GetMethod(name, Declared) ?? Mirrored(type).GetField(name, Declared);

        /// <summary>
        /// Sorting the "Type.Member" strings lets the asserts ignore the order in which the helper
        /// yields members.
        /// </summary>
        private static string[] Names(System.Collections.Generic.IEnumerable<MemberInfo> members) => members.Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();

        /// <summary>
        /// An assembly list of this assembly; its index is built at once, or left empty.
        /// </summary>
        private sealed class Host : IAssemblyListHost
        {
            /// <summary>
            /// With indexed false, the index is still created but nothing is added to it, so
            /// DependencyIndex is never null.
            /// </summary>
            public Host(bool indexed)
            {
                // The load context resolves references from the folder that holds the core
                // library.
                LoadContext = new MirrorLoadContext(Path.GetDirectoryName(typeof(object).Assembly.Location));
                // The test assembly is loaded by file name from the test output folder.
                Assembly = LoadContext.LoadAssemblyFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(DependencyTests).Assembly.Location)));
                AssemblyList = new AssemblyList();
                AssemblyList.Assemblies.Add(Assembly);
                // The index is created after AssemblyList is filled, because it takes this host as
                // its source.
                var index = new Index(this);
                // Only the indexed host adds the assembly. An unindexed one leaves queries to be
                // answered on demand.
                if (indexed)
                    index.Add(Assembly);
                DependencyIndex = index;
            }

            public Assembly Assembly { get; }
            public AssemblyList AssemblyList { get; }
            public DependencyIndex DependencyIndex { get; }
            public IAssemblyLoadContext LoadContext { get; }
            /// <summary>
            /// Builds a new AssemblyIndex on each call, through the same load context.
            /// </summary>
            public AssemblyIndex GetAssemblyIndex(Assembly assembly) => AssemblyIndex.Create(assembly, LoadContext);
        }

        /// <summary>
        /// Indexes on the calling thread (AddAssembly needs the shell's task scheduler).
        /// </summary>
        private sealed class Index : ResidentDependencyIndex
        {
            /// <summary>
            /// The base index reads the host it is given.
            /// </summary>
            public Index(IAssemblyListHost host) : base(host) { }
            /// <summary>
            /// Calls the protected indexing step directly, so the index is complete when the
            /// constructor returns.
            /// </summary>
            public void Add(Assembly assembly) => AddDependenciesToIndex(assembly);
        }

        [Fact]
        public void CallGraphListsTheCalledMethods()
        {
            // The graph's root is Run, and its children come from GetCallDependencies.
            var graph = new MemberDependencyGraph(Sample(typeof(DependencyCaller), "Run"), UiString.FromString("Call graph"), Helper.GetCallDependencies);
            var callees = graph.RootNode.GetChildNodes(null).ToArray();

            // The constructor call is headed by the type name with empty parentheses, and it comes
            // before Measure.
            Assert.Equal(new[] { "DependencyDerived()", "Measure()" }, callees.Select(node => node.Heading));
            // The call in Run names DependencyBase.Measure, the method that declares the virtual
            // slot, even though the object is a DependencyDerived.
            Assert.Equal("DependencyBase", ((MemberInfo)callees[1].Target).DeclaringType.Name);
            // The DependencyDerived constructor's only callee is the base constructor.
            Assert.Equal(new[] { "DependencyBase()" }, callees[0].GetChildNodes(null).Select(node => node.Heading));
        }

        [Fact]
        public void CallerGraphListsTheCallingMethods()
        {
            // Twice has one caller. DependencyBase.Measure is reached only from Run, because
            // DependencyDerived.Measure never calls base.Measure.
            Assert.Equal(new[] { "DependencyDerived.Measure" }, Names(Helper.GetCallerDependencies(Sample(typeof(DependencyDerived), "Twice"), null)));
            Assert.Equal(new[] { "DependencyCaller.Run" }, Names(Helper.GetCallerDependencies(Sample(typeof(DependencyBase), "Measure"), null)));
        }

        [Fact]
        public void OverridesAndImplementersOfAnInterfaceMethod()
        {
            // Only DependencyDerived declares an override. DependencyLeaf declares no methods, so
            // it adds none.
            Assert.Equal(new[] { "DependencyDerived.Measure" }, Names(Helper.GetOverrides(Sample(typeof(DependencyBase), "Measure"), null)));
            // The derived class implements the interface through its base, and overrides the method;
            // the leaf class inherits that override, which is listed once.
            Assert.Equal(new[] { "DependencyBase.Measure", "DependencyDerived.Measure" }, Names(Helper.GetImplementations(Sample(typeof(IDependencySample), "Measure"), null)).OrderBy(n => n));
        }

        [Fact]
        public void DerivedTypesExtendTheType()
        {
            // Only direct subclasses are listed, so DependencyLeaf, which derives from
            // DependencyDerived, is absent.
            Assert.Equal(new[] { "DependencyDerived" }, Helper.GetDerivedDependencies(Mirrored(typeof(DependencyBase)), null).Select(t => t.Name));
        }

        [Fact]
        public void FieldReadersAndWriters()
        {
            // No method is named count, so Sample falls back to the protected field.
            var field = Sample(typeof(DependencyBase), "count");

            // Only DependencyDerived.Measure assigns count, through count = count + 1.
            Assert.Equal(new[] { "DependencyDerived.Measure" }, Names(Helper.GetSetterDependencies(field, null)));
            // Both Measure methods read the field, so both appear as users.
            Assert.Equal(new[] { "DependencyBase.Measure", "DependencyDerived.Measure" }, Names(Helper.GetUsedDependencies(field, null)));
        }

        [Fact]
        public void ReferencedAssembliesOfAnAssembly()
        {
            var assembly = IndexedHost.Value.Assembly;
            // The graph's children come from GetReferencedDependencies applied to the assembly.
            var graph = new AssemblyDependencyGraph(assembly, UiString.FromString("References"), Helper.GetReferencedDependencies);
            var references = graph.RootNode.GetChildNodes(null).ToArray();

            // The headings match the assembly's metadata references, name for name and in the same
            // order.
            Assert.Equal(assembly.GetReferencedAssemblies().Select(name => name.Name), references.Select(node => node.Heading));
            // A node's target is the loaded referenced assembly, so types can be looked up in it.
            Assert.Contains(references, node => node.Heading == "Melravik.PeInspector" && ((Assembly)node.Target).GetType("Melravik.PeInspector.Reflection.DependencyIndex") != null);
        }

        /// <summary>
        /// A reference found in no folder is left out; the references that were found are listed.
        /// </summary>
        [Fact]
        public void ReferencesThatAreNotFoundAreSkipped()
        {
            // A fresh temporary folder gets copies of only the test assembly and the PeInspector
            // assembly.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            foreach (var file in new[] { typeof(DependencyTests).Assembly.Location, typeof(DependencyIndex).Assembly.Location })
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            // An unindexed host is enough here, since references are read from the loaded assembly
            // itself.
            var host = new Host(false);
            var assembly = host.LoadContext.LoadAssemblyFile(Path.Combine(folder, Path.GetFileName(typeof(DependencyTests).Assembly.Location)));
            var graph = new AssemblyDependencyGraph(assembly, UiString.FromString("References"), new DependencyGraphHelper(host).GetReferencedDependencies);
            var references = graph.RootNode.GetChildNodes(null).Select(node => node.Heading).ToArray();

            // The asserts expect Melravik.PeInspector and mscorlib to be resolved. Melravik.Mirror
            // is in neither the copied folder nor the core library's folder.
            Assert.Contains("Melravik.PeInspector", references);
            Assert.Contains("mscorlib", references);
            Assert.DoesNotContain("Melravik.Mirror", references);
        }

        /// <summary>
        /// The assembly page's root types: the types whose base type is declared elsewhere, each
        /// leading to the types derived from it.
        /// </summary>
        [Fact]
        public void RootTypesOfAnAssemblyLeadToTheirDerivedTypes()
        {
            var assembly = IndexedHost.Value.Assembly;
            // Root types come from GetRootTypes, and each root type's children come from
            // GetDerivedDependencies.
            var graph = new AssemblyMemberDependencyGraph(assembly, UiString.FromString("Root types"), Helper.GetRootTypes, Helper.GetDerivedDependencies);
            var roots = graph.RootNode.GetChildNodes(null).ToArray();

            // The graph's root node stands for the assembly itself.
            Assert.Same(assembly, graph.RootNode.Target);
            // DependencyDerived is not a root, since its base type is declared in this same
            // assembly.
            Assert.DoesNotContain(roots, node => node.Heading == "DependencyDerived");
            // Under DependencyBase, only its direct subclass is listed.
            Assert.Equal(new[] { "DependencyDerived" }, roots.Single(node => node.Heading == "DependencyBase").GetChildNodes(null).Select(node => node.Heading));
        }

        [Fact]
        public void ResourcesAreListedAndRead()
        {
            // The resources are read from the mirrored assembly.
            var resources = ResourceExtractor.ExtractResources(IndexedHost.Value.Assembly).ToArray();
            var sample = resources.Single(resource => resource.Name == "sample.txt");

            // The generated .g.resources entry comes first, then the embedded sample.txt.
            Assert.Equal(new[] { "AssemblyAnalyzer.Tests.g.resources", "sample.txt" }, resources.Select(resource => resource.Name));
            using (var reader = new StreamReader(sample.OpenStream()))
                Assert.Equal("Hello", reader.ReadToEnd());
            // The file type is taken from the resource name's .txt extension.
            Assert.Equal("*.txt", sample.FileType.Patterns.Single());
        }

        /// <summary>
        /// A member of an assembly that is not in the index has its dependencies calculated when
        /// asked; nothing is known to depend on it.
        /// </summary>
        [Fact]
        public void AssemblyNotYetIndexedIsScannedOnDemand()
        {
            // The index stays empty, so nothing has been scanned before the query.
            var host = new Host(false);
            var twice = new ModuleMemberReference(host.Assembly.GetType(typeof(DependencyDerived).FullName).GetMethod("Twice", Declared));
            // Asking for the dependencies of Twice makes the index scan its body on demand. Only
            // type dependencies are kept here.
            var dependencies = host.DependencyIndex.GetDependenciesOf(twice, null).OfType<MsilTypeDependency>().ToArray();

            // The "new ArgumentOutOfRangeException" yields an Instantiation use, and the throw of
            // that object yields a Thrown use of the same type.
            Assert.Contains(dependencies, d => d.Usage == MsilTypeUsage.Instantiation && d.GetTypeDependency().Name == "ArgumentOutOfRangeException");
            Assert.Contains(dependencies, d => d.Usage == MsilTypeUsage.Thrown && d.GetTypeDependency().Name == "ArgumentOutOfRangeException");
            // DependencyDerived.Measure calls Twice, but no caller has been indexed, so no
            // dependents are known.
            Assert.Empty(host.DependencyIndex.GetDependentsOf(twice, null));
        }
    }
}
