using System.Diagnostics;
using System.Reflection;
using Melravik.Mirror.CliMetadata;
using Melravik.Environment.Documents;

namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Represents the content of a document showing information about a CLI method.
	/// </summary>
	internal class MethodBaseDetailViewModel : MemberDetailViewModel
	{
		internal MethodBaseDetailViewModel(Environment.Documents.NavigationContext navigationContext, MethodBase methodBase, IMetadataHost metadataHost) : base(navigationContext, methodBase, metadataHost)
		{
			// Add tabs. First two are source and MSIL code. These will be present for all method types.
			Debug.Assert(methodBase != null);
			Debug.Assert(methodBase.DeclaringType != null);
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.SourceTitle), sourceDocumentViewModel, metadataIconProvider.GetImage(ImageKeys.CSharpCode)));
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.MsilTitle), msilDocumentViewModel, metadataIconProvider.GetImage(ImageKeys.MsilCode)));
			var extendedMethod = methodBase as IMirrorMethodInfo;
			if (extendedMethod != null)
			{
				// An RVA of zero has no body address to show, so the entry is left out.
				if (extendedMethod.Rva != 0)
				{
					// Padded to sixteen hex digits, so an RVA of 0x2050 shows as
					// 0x0000000000002050.
					Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.RvaLabel), UiString.FromString(string.Format("0x{0:X16}", extendedMethod.Rva))));
				}
				// A method of the native code type (a mixed-mode assembly) has its code in the
				// image, so the disassembly tab shows that code.
				if ((methodBase.GetMethodImplementationFlags() & MethodImplAttributes.CodeTypeMask) == MethodImplAttributes.Native)
				{
					var viewModel = new SourceDocumentViewModel(writer => DisassemblyDocumentBuilder.BuildDisassemblyDocument(extendedMethod.GetNativeImplementation(), writer), navigationContext, AssemblyAnalyzerEditor.AssemblyListingFileType, methodBase.Name);
					Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.DisassemblyTitle), viewModel, null));
				}
			}
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.CodeMetricsTitle), new CodeMetricsViewModel(methodBase), null));

			DependencyGraphsViewModel dependencyGraphs = new DependencyGraphsViewModel(navigationContext.NavigateToCommand);
			// This check repeats the null test despite the assertion, because Debug.Assert is
			// compiled out of release builds.
			if (methodBase.DeclaringType != null && methodBase.DeclaringType.IsInterface)
			{
				// Interface methods have no body, so list their implementations instead of a call graph.
				dependencyGraphs.AddGraph(new DependencyGraphViewModel(metadataHost, new MemberDependencyGraph(methodBase, UiString.FromString(Messages.ImplementedByTitle), graphHelper.GetImplementations)));
			}
			else
			{
				// List unique call dependency graphs first, because those are not in the other graph types.
				dependencyGraphs.AddGraph(new DependencyGraphViewModel(metadataHost, new MemberDependencyGraph(methodBase, UiString.FromString(Messages.CallGraphTitle), graphHelper.GetCallDependencies)));
				// Only virtual methods that are not sealed can have overrides, so other methods
				// get no override graph.
				if (methodBase.IsVirtual && !methodBase.IsFinal)
				{
					dependencyGraphs.AddGraph(new DependencyGraphViewModel(metadataHost, new MemberDependencyGraph(methodBase, UiString.FromString(Messages.OverriddenByTitle), graphHelper.GetOverrides)));
				}
			}
			// Callers are listed for every method, interface or not, so this graph comes last.
			dependencyGraphs.AddGraph(new DependencyGraphViewModel(metadataHost, new MemberDependencyGraph(methodBase, UiString.FromString(Messages.CallerGraphTitle), graphHelper.GetCallerDependencies)));
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.GraphsTitle), dependencyGraphs, null));

			// Add summary detail entries specific to methods.
			if (methodBase.MemberType == MemberTypes.Method)
			{
				// This cast holds because a member type of Method is always a MethodInfo;
				// constructors report Constructor and skip this block.
				var methodInfo = (MethodInfo)methodBase;
				// Add return type entry.
				if (methodInfo.ReturnType != null)
				{
					var returnTypeViewInfo = MemberViewInfo.GetTypeViewInfo(methodInfo.ReturnType);
					Summary.Details.Add(new SummaryDetailLinkItem(UiString.FromString(Messages.ReturnTypeLabel), UiString.FromString(returnTypeViewInfo.LongHeading), navigationContext.NavigateToCommand, methodInfo.ReturnType) { IconKey = returnTypeViewInfo.IconKey });
				}
				// Add base member entry for override methods.
				MethodInfo baseMethodInfo = methodInfo.GetBaseDefinition();
				// GetBaseDefinition returns the method itself when nothing is overridden, so the
				// entry only appears for overrides.
				if (baseMethodInfo != null && baseMethodInfo != methodInfo)
				{
					var viewInfo = MemberViewInfo.GetMethodViewInfo(baseMethodInfo);
					Summary.Details.Add(new SummaryDetailLinkItem(UiString.FromString(Messages.BaseMethodLabel), UiString.FromString(viewInfo.LongHeading), navigationContext.NavigateToCommand, baseMethodInfo) { IconKey = viewInfo.IconKey });
				}
			}
		}
	}
}
