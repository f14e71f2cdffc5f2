/*
 * Builds the detail document for a property, using the summary, tab list, and source and MSIL view
 * models inherited from MemberDetailViewModel. The summary gets one entry linking to the
 * property's type, and then the Source and MSIL tabs are added.
 */
using System.Diagnostics;
using System.Reflection;
using Melravik.Environment.Documents;

namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Represents the content of a document showing information about a CLI property.
	/// </summary>
	internal class PropertyDetailViewModel : MemberDetailViewModel
	{
		internal PropertyDetailViewModel(Environment.Documents.NavigationContext navigationContext, PropertyInfo property, IMetadataHost metadataHost) : base(navigationContext, property, metadataHost)
		{
			Debug.Assert(property != null);
			Debug.Assert(property.DeclaringType != null);

			// Add summary detail entries.
			if (property.PropertyType != null)
			{
				// The type's view info supplies both the heading text and the icon key, so the
				// entry shows the same label and icon as the type does elsewhere.
				MemberViewInfo viewInfo = MemberViewInfo.GetTypeViewInfo(property.PropertyType);
				// The link passes the property type to the navigation command, so choosing the
				// entry opens that type's document.
				Summary.Details.Add(new SummaryDetailLinkItem(UiString.FromString(Messages.PropertyTypeLabel), UiString.FromString(viewInfo.LongHeading), navigationContext.NavigateToCommand, property.PropertyType) { IconKey = viewInfo.IconKey });
			}
			// These two tabs are added after the summary entry and appear in the order of these
			// Add calls.
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.SourceTitle), sourceDocumentViewModel, metadataIconProvider.GetImage(ImageKeys.CSharpCode)));
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.MsilTitle), msilDocumentViewModel, metadataIconProvider.GetImage(ImageKeys.MsilCode)));
		}
	}
}
