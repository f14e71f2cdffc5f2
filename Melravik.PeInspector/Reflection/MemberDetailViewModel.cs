using System.Reflection;
using Melravik.Environment.Documents;
using Melravik.Environment.Services;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Base of the pages of types and members: a tabbed page whose content is the member, with
    /// the view models of the Source and MSIL tabs and the services that the pages' other tabs
    /// use.
    /// </summary>
    internal abstract class MemberDetailViewModel : TabbedDetailViewModel
    {
        protected readonly SourceDocumentViewModel sourceDocumentViewModel;
        protected readonly SourceDocumentViewModel msilDocumentViewModel;
        protected readonly IImageProvider metadataIconProvider;
        protected readonly DependencyGraphHelper graphHelper;
        protected readonly IAssemblyListHost assemblyListHost;

        protected MemberDetailViewModel(NavigationContext navigationContext, MemberInfo member, IMetadataHost metadataHost)
            : base(navigationContext, member, UiString.FromString(MemberViewInfo.GetMemberViewInfo(member).Heading))
        {
            metadataIconProvider = AssemblyAnalyzerEditor.MetadataIconProvider;
            Summary.IconKey = MemberViewInfo.GetMemberIconKey(member);
            Summary.IconProvider = metadataIconProvider;

            sourceDocumentViewModel = new SourceDocumentViewModel(writer => metadataHost.BuildSourceDocument(member, writer), navigationContext, AssemblyAnalyzerEditor.CSharpFileType, member.Name);
            msilDocumentViewModel = new SourceDocumentViewModel(writer => new MsilDocumentBuilder(writer, member, metadataHost.GetDisassemblyResult).WriteMemberDeclaration(member), navigationContext, AssemblyAnalyzerEditor.MsilFileType, member.Name);
            assemblyListHost = metadataHost.AssemblyListHost;
            graphHelper = new DependencyGraphHelper(assemblyListHost);
        }
    }
}
