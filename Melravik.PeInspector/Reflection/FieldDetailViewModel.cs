/*
 * Builds the detail view for a field: a summary with its relative virtual address and a link to
 * its type, tabs for source and MSIL, and a graphs tab. That tab holds two member graphs rooted at
 * the field, one under the assigned-by heading and one under the used-by heading.
 */
using System.Reflection;
using Melravik.Environment.Documents;
using Melravik.Mirror.CliMetadata;
namespace Melravik.PeInspector.Reflection
{
	class FieldDetailViewModel : MemberDetailViewModel
	{
		internal FieldDetailViewModel(NavigationContext navigationContext, FieldInfo field, IMetadataHost metadataHost)
		 : base(navigationContext, field, metadataHost)
		{
			// The address is shown only for fields from a mirror assembly whose Rva is not null;
			// an Rva of 0x2050 is shown as 0x0000000000002050.
			var assemblyField = field as IMirrorFieldInfo;
			if (assemblyField != null)
			{
				if (assemblyField.Rva != null)
				{
					Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.RvaLabel), UiString.FromString(string.Format("0x{0:X16}", assemblyField.Rva))));
				}
			}
			
			// With a null field type the link is left out, but the tabs are still added.
			if (field.FieldType != null)
			{
				var fieldTypeInfo = MemberViewInfo.GetTypeViewInfo(field.FieldType);
				Summary.Details.Add(new SummaryDetailLinkItem(UiString.FromString(Messages.FieldTypeLabel), UiString.FromString(fieldTypeInfo.LongHeading), navigationContext.NavigateToCommand, field.FieldType) { IconKey = fieldTypeInfo.IconKey });
			}
			
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.SourceTitle), sourceDocumentViewModel, metadataIconProvider.GetImage(ImageKeys.CSharpCode)));
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.MsilTitle), msilDocumentViewModel, metadataIconProvider.GetImage(ImageKeys.MsilCode)));
			
			var graphsViewModel = new DependencyGraphsViewModel(navigationContext.NavigateToCommand);
			// Each graph gets its own graphHelper delegate, so the two differ only in title and in
			// which dependencies they follow.
			graphsViewModel.AddGraph(new DependencyGraphViewModel(metadataHost, new MemberDependencyGraph(field, UiString.FromString(Messages.AssignedByHeading), graphHelper.GetSetterDependencies)));
			graphsViewModel.AddGraph(new DependencyGraphViewModel(metadataHost, new MemberDependencyGraph(field, UiString.FromString(Messages.UsedByHeading), graphHelper.GetUsedDependencies)));
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.GraphsTitle), graphsViewModel, null));
		}
	}
}
