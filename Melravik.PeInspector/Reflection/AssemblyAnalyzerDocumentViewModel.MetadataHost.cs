using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Melravik.Environment.Commanding;
using Melravik.Environment.Documents;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The pages of the documents: the detail view model of each navigation target, the XAML tab
    /// of types with compiled markup, and a document of its own for a target opened in a new view.
    /// </summary>
    internal partial class AssemblyAnalyzerDocumentViewModel : IMetadataHost
    {
        public object CreateBamlViewModel(Stream bamlStream, string name, Assembly assembly, NavigationContext navigationContext)
        {
            // The bytes are kept, since the document may be built more than once.
            byte[] bytes;
            using (var memoryStream = new MemoryStream())
            {
                bamlStream.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();
            }
            var loadContext = AssemblyListHost.LoadContext;
            return new SourceDocumentViewModel(
                writer => XamlDocumentBuilder.Build(XamlDocumentBuilder.CreateThemeBamlReader(new MemoryStream(bytes), assembly), writer, assembly, loadContext),
                navigationContext, AssemblyAnalyzerEditor.XamlFileType, name + ".xaml");
        }

        /// <summary>
        /// The page of a type, method or constructor, field, property, event, namespace scope,
        /// assembly or resource; null for other targets, so that the current page stays.
        /// </summary>
        protected override DetailViewModel GetDetailViewModelFor(object obj, NavigationContext navigationContext)
        {
            var type = obj as Type;
            if (type != null)
                return new TypeDetailViewModel(navigationContext, type, this);
            var method = obj as MethodBase;
            if (method != null)
                return new MethodBaseDetailViewModel(navigationContext, method, this);
            var field = obj as FieldInfo;
            if (field != null)
                return new FieldDetailViewModel(navigationContext, field, this);
            var property = obj as PropertyInfo;
            if (property != null)
                return new PropertyDetailViewModel(navigationContext, property, this);
            var eventInfo = obj as EventInfo;
            if (eventInfo != null)
                return new EventDetailViewModel(navigationContext, eventInfo, this);
            var scope = obj as NamespaceScope;
            if (scope != null)
                return CreateNamespaceDetailViewModel(scope, navigationContext);
            var assembly = obj as Assembly;
            if (assembly != null)
                return CreateAssemblyDetailViewModel(assembly, navigationContext);
            var resource = obj as AssemblyResource;
            if (resource != null)
                return CreateResourceDetailViewModel(resource, navigationContext);
            return base.GetDetailViewModelFor(obj, navigationContext);
        }

        private DetailViewModel CreateNamespaceDetailViewModel(NamespaceScope scope, NavigationContext navigationContext)
        {
            var viewInfo = MemberViewInfo.GetMemberViewInfo(scope);
            var detail = new TabbedDetailViewModel(navigationContext, scope, UiString.FromString(viewInfo.Heading));
            detail.Summary.IconKey = viewInfo.IconKey;
            detail.Summary.IconProvider = AssemblyAnalyzerEditor.MetadataIconProvider;
            detail.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.TypesTitle), new NamespaceTypesViewModel(scope, this, navigationContext.NavigateToCommand), null));
            return detail;
        }

        /// <summary>
        /// The assembly page: version, culture and file, then the Source tab, the graphs of the
        /// assemblies it references and of its root types (whose base type is declared elsewhere;
        /// below each, the types derived from it), and its resources.
        /// </summary>
        private DetailViewModel CreateAssemblyDetailViewModel(Assembly assembly, NavigationContext navigationContext)
        {
            var name = assembly.GetName();
            var detail = new TabbedDetailViewModel(navigationContext, assembly, UiString.FromString(name.Name));
            detail.Summary.IconKey = MetadataIconKeys.Assembly;
            detail.Summary.IconProvider = AssemblyAnalyzerEditor.MetadataIconProvider;
            detail.Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.VersionHeading), UiString.FromString(Convert.ToString(name.Version, CultureInfo.InvariantCulture))));
            detail.Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.CultureLabel), UiString.FromString(name.CultureInfo == null ? String.Empty : name.CultureInfo.Name)));
            detail.Summary.Details.Add(new SummaryDetailLinkItem(UiString.FromString(Messages.PathLabel), UiString.FromString(assembly.Location), CommonCommands.BrowseToFileCommand, assembly.Location));

            var sourceDocumentViewModel = new SourceDocumentViewModel(writer => BuildSourceDocument(assembly, writer), navigationContext, AssemblyAnalyzerEditor.CSharpFileType, name.Name);
            detail.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.SourceTitle), sourceDocumentViewModel, AssemblyAnalyzerEditor.MetadataIconProvider.GetImage(ImageKeys.CSharpCode)));

            var graphHelper = new DependencyGraphHelper(AssemblyListHost);
            var graphsViewModel = new DependencyGraphsViewModel(navigationContext.NavigateToCommand);
            graphsViewModel.AddGraph(new DependencyGraphViewModel(this, new AssemblyDependencyGraph(assembly, UiString.FromString(Messages.ReferencesTitle), graphHelper.GetReferencedDependencies)));
            graphsViewModel.AddGraph(new DependencyGraphViewModel(this, new AssemblyMemberDependencyGraph(assembly, UiString.FromString(Messages.RootTypesTitle), graphHelper.GetRootTypes, graphHelper.GetDerivedDependencies)));
            detail.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.GraphsTitle), graphsViewModel, null));
            detail.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.ResourcesTitle), new AssemblyResourcesViewModel(assembly, navigationContext.NavigateToCommand), null));
            return detail;
        }

        /// <summary>
        /// The page of a resource: a command that saves it to a file and, for compiled markup
        /// (.baml), its XAML.
        /// </summary>
        private DetailViewModel CreateResourceDetailViewModel(AssemblyResource resource, NavigationContext navigationContext)
        {
            var detail = new TabbedDetailViewModel(navigationContext, resource, UiString.FromString(resource.Name));
            detail.Summary.Commands.Add(new CommandViewModel(new DelegatedCommand(() => SaveResource(resource)), UiString.FromString(Messages.SaveResourceToFileText)));
            if (resource.Name.EndsWith(".baml", StringComparison.OrdinalIgnoreCase))
            {
                using (var bamlStream = resource.OpenStream())
                    detail.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.XamlTitle), CreateBamlViewModel(bamlStream, Path.GetFileNameWithoutExtension(resource.Name), resource.Assembly, navigationContext), AssemblyAnalyzerEditor.MetadataIconProvider.GetImage(ImageKeys.Xaml)));
            }
            return detail;
        }

        private void SaveResource(AssemblyResource resource)
        {
            var fileName = PromptSourceDocumentFileName(Path.GetFileNameWithoutExtension(resource.Name), resource.FileType);
            if (fileName == null)
                return;
            using (var source = resource.OpenStream())
            using (var target = File.Create(fileName))
                source.CopyTo(target);
        }

        /// <summary>
        /// Opens the target in a document of its own that keeps this host's services. A page is
        /// opened by its content, so that the new document has a page of its own.
        /// </summary>
        protected override void OpenNewView(object arg)
        {
            var detail = arg as DetailViewModel;
            if (detail != null && detail.Content != null)
                arg = detail.Content;
            if (arg == null)
                return;

            var document = new MetadataDocumentViewModel(Editor, AssemblyListHost);
            document.NavigateTo(arg, true);
            document.IsFloating = IsFloating;
            DocumentManager.ShowDocument(document);
        }
    }
}
