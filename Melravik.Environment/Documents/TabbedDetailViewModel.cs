/*
 * Detail view model that keeps an observable list of tab pages and tracks which one is selected,
 * raising a change notification each time the selection is set.
 */
using System.Collections.ObjectModel;

using System.Collections.Specialized;
using System.Linq;
namespace Melravik.Environment.Documents
{
    [ViewType(typeof(TabbedDetailView))]
    public class TabbedDetailViewModel : DetailViewModel
    {
        private TabPageViewModel _selectedTab;

        public TabbedDetailViewModel(NavigationContext navigationContext, object content, UiString heading)
            : base(navigationContext, content, heading)
        {
            this.Tabs = new ObservableCollection<TabPageViewModel>();
            this.Tabs.CollectionChanged += Tabs_CollectionChanged;
        }

        /// <summary>
        /// Only fills an empty selection: adding the first tab selects it, and later list changes
        /// leave an existing selection alone.
        /// </summary>
        void Tabs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.SelectedTab == null)
            {
                this.SelectedTab = Tabs.FirstOrDefault();
            }
        }

        public TabPageViewModel SelectedTab
        {
            get
            {
                return this._selectedTab;
            }
            set
            {
                // No equality check, so setting the same tab again still notifies listeners.
                this._selectedTab = value;
                this.OnPropertyChanged("SelectedTab");
            }
        }

        public ObservableCollection<TabPageViewModel> Tabs { get; private set; }
    }
}
