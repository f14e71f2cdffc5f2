/*
 * Lets a navigation document get its detail view model from a delegate supplied at construction,
 * which receives the navigated object and the navigation context. Whenever the current detail
 * changes, the document's title and icon are refreshed from that detail's summary.
 */
using System;

namespace Melravik.Environment.Documents
{
    [ViewType(typeof(DetailSurrogateView))]
    public class DetailSurrogateViewModel : NavigationDocumentViewModel
    {
        public DetailSurrogateViewModel(Func<object, NavigationContext, DetailViewModel> detailDelegate)
        {
            if (detailDelegate == null)
                throw new ArgumentNullException("detailDelegate");
            
            DetailDelegate = detailDelegate;
        }

        public Func<object, NavigationContext, DetailViewModel> DetailDelegate { get; private set; }

        protected override DetailViewModel GetDetailViewModelFor(object obj, NavigationContext navigationContext)
        {
            // The delegate is called each time the base class asks for a detail, so it decides
            // whether to build a new view model or reuse one.
            return DetailDelegate(obj, navigationContext);
        }

        protected override void OnCurrentDetailViewModelChanged()
        {
            base.OnCurrentDetailViewModelChanged();
            var vmodel = CurrentDetailViewModel;
            if (vmodel != null)
            {
                var summary = vmodel.Summary;
                Title = summary.Heading;
                // IconSource is only replaced when the summary has both a key and a provider, so
                // otherwise the previous icon stays.
                if (summary.IconKey != null && summary.IconProvider != null)
                    IconSource = summary.IconProvider.GetImage(summary.IconKey);
            }
            else
            {
                IconSource = null;
                Title = DocumentViewModel.UntitledDocumentTitle;
            }
            // This repeats the title choice above, so the final title is still the summary
            // heading, or the untitled title when there is no detail.
            Title = CurrentDetailViewModel != null ?
                CurrentDetailViewModel.Summary.Heading :
                DocumentViewModel.UntitledDocumentTitle;
        }
    }
}
