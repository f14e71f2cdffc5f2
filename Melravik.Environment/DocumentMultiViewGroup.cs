/*
 * Keeps a list of document view models and raises Changed after every edit made through
 * ViewModels, because the constructor hooks the list's own change notifications.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Melravik.Environment
{
    internal class DocumentMultiViewGroup
    {
        public DocumentMultiViewGroup()
        {
            _viewModels = new ObservableCollection<DocumentViewModel>();
            _viewModels.CollectionChanged += ViewModels_CollectionChanged;
        }

        private void ViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChanged();
        }

        public event System.EventHandler Changed;

        protected virtual void OnChanged()
        {
            if (Changed != null)
                Changed(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Callers edit this list directly; any add, remove or replace still raises Changed.
        /// </summary>
        public System.Collections.Generic.IList<DocumentViewModel> ViewModels { get { return _viewModels; } }

        private ObservableCollection<DocumentViewModel> _viewModels;
    }
}
