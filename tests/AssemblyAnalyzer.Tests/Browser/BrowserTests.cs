/*
 * Each test loads this test assembly into a new MirrorLoadContext and checks one part of the
 * browser: the namespace index, the headings and icon keys of view infos, the background search
 * and its navigation, and the XML round trip of the assembly list. Types are fetched from the
 * loaded assembly by name, so every assertion sees the mirrored copy and not the runtime's own
 * types.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Xml.Serialization;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection;
using Xunit;

namespace AssemblyAnalyzer.Tests.Browser
{
    /// <summary>
    /// The assembly browser's jobs on this test assembly, loaded through MirrorLoadContext as the
    /// assembly list loads it (the samples are in BrowserSamples.cs).
    /// </summary>
    public class BrowserTests
    {
        /// <summary>
        /// NonPublic is included so the private field, the protected property and the internal
        /// nested type can be found. DeclaredOnly keeps inherited members out.
        /// </summary>
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private static readonly string TestAssemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(BrowserTests).Assembly.Location));

        /// <summary>
        /// The context is given the directory that holds the assembly defining System.Object.
        /// </summary>
        private static MirrorLoadContext NewContext() => new MirrorLoadContext(Path.GetDirectoryName(typeof(object).Assembly.Location));

        private static Assembly LoadTestAssembly(MirrorLoadContext context) => context.LoadAssemblyFile(TestAssemblyPath);

        [Fact]
        public void IndexListsNamespacesAndTheirTopLevelTypes()
        {
            var context = NewContext();
            var index = AssemblyIndex.Create(LoadTestAssembly(context), context);

            var scope = index.GetNamespaceScope("AssemblyAnalyzer.Tests.Browser");

            Assert.Contains(scope, index.Namespaces);
            // Filtering on "B" keeps other types in the namespace from affecting the result.
            // Ordinal order puts "BasketHandler" before "Basket`1" because 'H' (0x48) sorts below
            // '`' (0x60). The nested Slot is absent here and is found through GetAllTypes instead.
            Assert.Equal(new[] { "BasketHandler", "Basket`1", "BrowserTests" }, scope.Types.Select(t => t.Name).Where(n => n.StartsWith("B")).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Contains(index.GetAllTypes(), t => t.Name == "Slot" && t.DeclaringType.Name == "Basket`1");
            // An unknown namespace gives null, not an empty scope.
            Assert.Null(index.GetNamespaceScope("No.Such.Namespace"));
        }

        [Fact]
        public void ViewInfosGiveCSharpHeadingsAndVisibilityIcons()
        {
            // typeof(Basket<>).FullName is "AssemblyAnalyzer.Tests.Browser.Basket`1", the metadata
            // name, while the heading shows "Basket<T>".
            var basket = LoadTestAssembly(NewContext()).GetType(typeof(Basket<>).FullName);

            var type = MemberViewInfo.GetTypeViewInfo(basket);
            var add = MemberViewInfo.GetMemberViewInfo(basket.GetMethod("Add"));

            Assert.Equal(new[] { "Basket<T>", "AssemblyAnalyzer.Tests.Browser.Basket<T>", "class" }, new[] { type.Heading, type.LongHeading, type.IconKey });
            Assert.Equal(new[] { "Add(T)", "AssemblyAnalyzer.Tests.Browser.Basket<T>.Add(T)", "method" }, new[] { add.Heading, add.LongHeading, add.IconKey });
            Assert.Equal("Basket(int)", MemberViewInfo.GetMemberViewInfo(basket.GetConstructors()[0]).Heading);
            // Icon keys append the visibility to the kind: "private", "family" for protected and
            // "assembly" for internal. Public members, such as the event and the delegate, get no
            // suffix.
            Assert.Equal(new[] { "field_private", "property_family", "event", "struct_assembly", "delegate" }, new[]
            {
                MemberViewInfo.GetMemberIconKey(basket.GetField("count", Declared)),
                MemberViewInfo.GetMemberIconKey(basket.GetProperty("Label", Declared)),
                MemberViewInfo.GetMemberIconKey(basket.GetEvent("Emptied")),
                MemberViewInfo.GetMemberIconKey(basket.GetNestedType("Slot", Declared)),
                MemberViewInfo.GetMemberIconKey(basket.Assembly.GetType(typeof(BasketHandler).FullName))
            });
        }

        [Fact]
        public void SearchFindsTypesAndMembersAndNavigatesToThePickedOne()
        {
            var context = NewContext();
            var navigated = new RecordingCommand();
            // The factory builds each assembly's index with the same context that loaded it.
            var search = new AssemblyListSearchViewModel(new[] { LoadTestAssembly(context) }, a => AssemblyIndex.Create(a, context), navigated);
            var found = new ManualResetEventSlim();
            // Results arrive on another thread, so the test waits for this notification and does
            // not read them at once.
            search.PropertyChanged += (sender, e) => { if (e.PropertyName == "Results") found.Set(); };

            // The lowercase term still finds "Basket". Add is not a result even though its long
            // heading contains "Basket<T>", which shows that matching uses the member's own name.
            search.SearchTerm = "basket";

            Assert.True(found.Wait(10000));
            var headings = search.Results.Select(r => r.ViewInfo.LongHeading).ToArray();
            Assert.Contains("AssemblyAnalyzer.Tests.Browser.Basket<T>", headings);
            Assert.Contains("AssemblyAnalyzer.Tests.Browser.BasketHandler", headings);
            Assert.DoesNotContain(headings, h => h.EndsWith(".Add(T)"));
            // Picking a result executes the navigation command with that result's member.
            search.SelectedResult = search.Results.First();
            Assert.Same(search.Results.First().Member, navigated.Parameter);
        }

        [Fact]
        public void ListIsSavedAndReadBackWithItsAssembliesAndFavorites()
        {
            var list = new AssemblyList();
            list.Attach(NewContext());
            int added = 0;
            list.AssemblyAdded += (sender, e) => added++;
            var assembly = LoadTestAssembly((MirrorLoadContext)list.LoadContext);
            list.AddAssembly(assembly);
            // The second add of the same assembly raises no event, as the later assertion that
            // added is 1 shows.
            list.AddAssembly(assembly);
            // The token's top byte, 0x06, is the ECMA-335 MethodDef table, and the low bytes give
            // row 1. The test checks only that the value survives serialization.
            list.Favorites = new[] { new AssemblyMemberRef { AssemblyDisplayName = assembly.FullName, MemberToken = 0x06000001 } };

            var text = new StringWriter();
            new XmlSerializer(typeof(AssemblyList)).Serialize(text, list);
            var readBack = (AssemblyList)new XmlSerializer(typeof(AssemblyList)).Deserialize(new StringReader(text.ToString()));
            // The deserialized list has to be attached to a context before its Assemblies are
            // read. The assertion then shows that only the stored file path comes back.
            readBack.Attach(NewContext());

            Assert.Equal(1, added);
            Assert.Equal(new[] { TestAssemblyPath }, readBack.Assemblies.Select(a => a.Location));
            Assert.Equal(assembly.FullName, readBack.Favorites.Single().AssemblyDisplayName);
            Assert.Equal(0x06000001, readBack.Favorites.Single().MemberToken);
        }

        /// <summary>
        /// Records the parameter it was executed with.
        /// </summary>
        private class RecordingCommand : ICommand
        {
            /// <summary>
            /// Holds the last parameter passed to Execute. CanExecute is always true and the event
            /// is a no-op.
            /// </summary>
            public object Parameter;
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => Parameter = parameter;
        }
    }
}
