using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A list filtered by a search term. Each change of the term starts a search off the UI
    /// thread; its results replace <see cref="Results"/> on the thread that created the view
    /// model, unless a later search has started meanwhile. The first read of the results starts
    /// the search for the initial term.
    /// </summary>
    internal abstract class SearchViewModel<T> : NotifierObject
    {
        private readonly SynchronizationContext _synchronizationContext;
        private string _searchTerm;
        private int _searchVersion;
        private bool _isSearchStarted;
        private IEnumerable<T> _results;

        protected SearchViewModel()
        {
            // Null where there is no UI thread; results are then set on the searching thread.
            _synchronizationContext = SynchronizationContext.Current;
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                _searchTerm = value;
                OnPropertyChanged();
                StartSearch();
            }
        }

        public IEnumerable<T> Results
        {
            get
            {
                if (!_isSearchStarted)
                    StartSearch();
                return _results;
            }
        }

        /// <summary>
        /// Returns the items that match the term; runs off the UI thread.
        /// </summary>
        protected abstract IEnumerable<T> OnSearchAsync(string searchTerm, int searchVersion);

        /// <summary>
        /// Called on the UI thread before <see cref="Results"/> changes to <paramref name="results"/>.
        /// </summary>
        protected virtual void OnResultsChanging(IEnumerable<T> results)
        {
        }

        private void StartSearch()
        {
            _isSearchStarted = true;
            var searchTerm = _searchTerm;
            var searchVersion = Interlocked.Increment(ref _searchVersion);
            Task.Run(() =>
            {
                var results = OnSearchAsync(searchTerm, searchVersion);
                if (_synchronizationContext == null)
                    SetResults(results, searchVersion);
                else
                    _synchronizationContext.Post(state => SetResults(results, searchVersion), null);
            });
        }

        private void SetResults(IEnumerable<T> results, int searchVersion)
        {
            // A result that a later search has overtaken is dropped.
            if (searchVersion != _searchVersion)
                return;
            OnResultsChanging(results);
            _results = results;
            OnPropertyChanged("Results");
        }
    }
}
