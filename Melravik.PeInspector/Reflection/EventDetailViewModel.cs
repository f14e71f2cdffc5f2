/*
 * Builds the detail view for an event. It adds a link to the handler type plus source and MSIL
 * tabs to the members that MemberDetailViewModel provides.
 */
using System.Reflection;
using Melravik.Environment.Documents;
namespace Melravik.PeInspector.Reflection
{
	class EventDetailViewModel : MemberDetailViewModel
	{
		internal EventDetailViewModel(NavigationContext navigationContext, EventInfo eventInfo, IMetadataHost metadataHost)
		 : base(navigationContext, eventInfo, metadataHost)
		{
			// The link is skipped when the handler type is null; otherwise it navigates to that
			// type and shows its long heading and icon.
			if (eventInfo.EventHandlerType != null)
			{
				var handlerTypeInfo = MemberViewInfo.GetTypeViewInfo(eventInfo.EventHandlerType);
				Summary.Details.Add(new SummaryDetailLinkItem(UiString.FromString(Messages.EventHandlerTypeLabel), UiString.FromString(handlerTypeInfo.LongHeading), navigationContext.NavigateToCommand, eventInfo.EventHandlerType) { IconKey = handlerTypeInfo.IconKey });
			}
			
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.SourceTitle), sourceDocumentViewModel, metadataIconProvider.GetImage(ImageKeys.CSharpCode)));
			Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.MsilTitle), msilDocumentViewModel, metadataIconProvider.GetImage(ImageKeys.MsilCode)));
		}
	}
}
