/*
 * Holds a navigated item's content together with its navigation context and a summary built from a
 * heading.
 */
using System;

namespace Melravik.Environment.Documents
{
    [ViewType(typeof(DetailView))]
    public class DetailViewModel : NotifierObject
    {
        public object Content { get; private set; }

        public DetailViewModel(NavigationContext navigationContext, object content, UiString heading)
        {
            if (navigationContext == null)
                throw new ArgumentNullException("navigationContext");

            NavigationContext = navigationContext;
            Content = content;
            // The summary is created once here and is never replaced, so readers can cache it.
            Summary = new SummaryViewModel(heading);
        }

        public NavigationContext NavigationContext { get; private set; }

        public SummaryViewModel Summary { get; private set; }
    }
}
