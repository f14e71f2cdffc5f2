using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Melravik.Environment;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The Members tab of a type page: the members the type declares, searchable by name and
    /// grouped by their kind when the view settings ask for it.
    /// </summary>
    [ViewType(typeof(TypeMembersView))]
    internal class TypeMembersViewModel : SearchViewModel<TypeMemberItem>
    {
        private readonly TypeMemberItem[] _memberItems;

        public TypeMembersViewModel(Type type, IMetadataHost host, ICommand navigateToCommand)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (host == null)
                throw new ArgumentNullException("host");

            Type = type;
            Host = host;
            NavigateToCommand = navigateToCommand;
            _memberItems = AssemblyIndex.GetTypeMembers(type)
                .Select(member => new TypeMemberItem(member, MemberViewInfo.GetMemberViewInfo(member)))
                .ToArray();
        }

        public Type Type { get; private set; }

        public IMetadataHost Host { get; private set; }

        public ICommand NavigateToCommand { get; private set; }

        /// <summary>
        /// Whether the members are grouped by kind; the setting is shared with every view that
        /// reads it.
        /// </summary>
        public bool GroupsMembersByKind
        {
            get { return Host.ViewSettings.GroupTypeMembers; }
            set
            {
                Host.ViewSettings.GroupTypeMembers = value;
                ApplyGrouping(Results);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The members whose names contain the term, ignoring case; all of them for an empty term.
        /// </summary>
        protected override IEnumerable<TypeMemberItem> OnSearchAsync(string searchTerm, int searchVersion)
        {
            if (String.IsNullOrEmpty(searchTerm))
                return _memberItems;
            return _memberItems.Where(item => item.MemberName.IndexOf(searchTerm, StringComparison.InvariantCultureIgnoreCase) >= 0).ToArray();
        }

        protected override void OnResultsChanging(IEnumerable<TypeMemberItem> results)
        {
            base.OnResultsChanging(results);
            ApplyGrouping(results);
        }

        private void ApplyGrouping(IEnumerable<TypeMemberItem> results)
        {
            if (results == null)
                return;
            ICollectionView view = CollectionViewSource.GetDefaultView(results);
            view.GroupDescriptions.Clear();
            if (GroupsMembersByKind)
                view.GroupDescriptions.Add(new PropertyGroupDescription("Member.MemberType"));
        }
    }
}
