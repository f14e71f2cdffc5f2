#region Using Directives

using Melravik.Environment;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

#endregion

namespace Melravik.PeInspector.Reflection
{
    [ViewType(typeof(NamespaceTypesView))]
    internal class NamespaceTypesViewModel : SearchViewModel<TypeItem>
    {
        #region Data

        private NamespaceScope _namespaceScope;

        private IMetadataHost _host;

        private ICommand _navigateToCommand;

        private IEnumerable<TypeItem> _typeItems;

        #endregion

        #region Properties

        public NamespaceScope NamespaceScope
        {
            get { return this._namespaceScope; }

            private set { this._namespaceScope = value; }
        }

        public IMetadataHost Host
        {
            get { return _host; }

            private set { _host = value; }
        }

        public NamespaceTypesViewModel(
            NamespaceScope namespaceScope,
            IMetadataHost host,
            ICommand navigateToCommand)
        {
            // Scope and host are required; the navigate command may be null.
            if (namespaceScope == null)
            {
                throw new ArgumentNullException("namespaceScope");
            }

            if (host == null)
            {
                throw new ArgumentNullException("host");
            }

            this.NamespaceScope = namespaceScope;
            this.Host = host;
            this.NavigateToCommand = navigateToCommand;
            this.PopulateItems();
        }

        public ICommand NavigateToCommand
        {
            get { return this._navigateToCommand; }

            private set { this._navigateToCommand = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether namespace types are grouped by their kind or if they are shown in 
        /// corresponding grouped boxes
        /// </summary>
        public bool GroupsTypesByKind
        {
            get
            {
                // The setting lives in shared editor view settings, so it carries over to every
                // view that reads it. The host reads them through its editor.
                return Host.ViewSettings.GroupTypeMembers;
            }

            set
            {
                Host.ViewSettings.GroupTypeMembers = value;
                this.OnGroupsTypesByKindChanged();
            }
        }
        #endregion

        #region Event Handlers

        protected virtual void OnGroupsTypesByKindChanged()
        {
            this.ApplyGrouping(this.Results);
            this.OnPropertyChanged("GroupsTypesByKind");
        }



        #endregion

        #region Methods

        private void PopulateItems()
        {
            // Types are sorted by name once, when the view model is created, so every search
            // result keeps alphabetical order without sorting again.
            var typesUnsorted = this.NamespaceScope.Types.OrderBy(m => m.Name).ToArray();
            var itemsUnsorted = new List<TypeItem>();

            foreach (var type in typesUnsorted)
            {
                var typeItem = new TypeItem(
                    type,
                    MemberViewInfo.GetTypeViewInfo(type));

                itemsUnsorted.Add(typeItem);
            }

            this._typeItems = itemsUnsorted;
        }

        #endregion

        /// <summary>
        /// Returns the types whose names contain the search term.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="searchVersion">The search version.</param>
        /// <returns></returns>
        protected override IEnumerable<TypeItem> OnSearchAsync(string searchTerm, int searchVersion)
        {
            // A null or empty term returns the whole alphabetical list itself rather than a
            // filtered copy.
            if (string.IsNullOrEmpty(searchTerm))
            {
                return _typeItems;
            }
            else
            {
                // Matching ignores case under the invariant culture, so a search for "list" finds
                // "ArrayList" and "LISTENER" alike on any machine locale. ToArray runs the filter
                // once here, so the results are not re-filtered each time a view enumerates them.
                // IndexOf, since net48 has no string.Contains with a comparison.
                var lastResults = this._typeItems.Where(t => t.MemberName.IndexOf(searchTerm, StringComparison.InvariantCultureIgnoreCase) >= 0).ToArray();
                return lastResults;
            }
        }

        /// <summary>
        /// Grouping must be applied to each new result set before it is shown, because a new
        /// sequence has a fresh view without groups.
        /// </summary>
        protected override void OnResultsChanging(IEnumerable<TypeItem> results)
        {
            base.OnResultsChanging(results);
            this.ApplyGrouping(results);
        }

        private void ApplyGrouping(IEnumerable<TypeItem> results)
        {
            // Grouping is set on the default collection view of the results sequence, which is the
            // view a bound list shows, so clearing and re-adding groups here takes effect without
            // rebinding.
            ICollectionView view = CollectionViewSource.GetDefaultView(results);
            // Groups are cleared first so that turning grouping off, or applying it again, never
            // stacks a second "Kind" grouping.
            view.GroupDescriptions.Clear();

            if (this.GroupsTypesByKind)
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription("Kind"));
            }
        }
    }
}
