using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Searches the types and members of all assemblies of a list by name; picking a result
    /// navigates to its member.
    /// </summary>
    internal class AssemblyListSearchViewModel : SearchViewModel<TypeMemberItem>
    {
        private readonly IList<Assembly> _assemblies;
        private readonly Func<Assembly, AssemblyIndex> _getIndex;
        private readonly ICommand _navigateToCommand;
        private TypeMemberItem _selectedResult;

        public AssemblyListSearchViewModel(IList<Assembly> assemblies, Func<Assembly, AssemblyIndex> getIndex, ICommand navigateToCommand)
        {
            if (assemblies == null)
                throw new ArgumentNullException("assemblies");
            if (getIndex == null)
                throw new ArgumentNullException("getIndex");
            if (navigateToCommand == null)
                throw new ArgumentNullException("navigateToCommand");

            _assemblies = assemblies;
            _getIndex = getIndex;
            _navigateToCommand = navigateToCommand;
        }

        /// <summary>
        /// Setting a result navigates to its member.
        /// </summary>
        public TypeMemberItem SelectedResult
        {
            get { return _selectedResult; }
            set
            {
                _selectedResult = value;
                OnPropertyChanged();
                if (value != null && _navigateToCommand.CanExecute(value.Member))
                    _navigateToCommand.Execute(value.Member);
            }
        }

        /// <summary>
        /// An empty term finds nothing; otherwise the types, then the members, whose names
        /// contain the term, ignoring case.
        /// </summary>
        protected override IEnumerable<TypeMemberItem> OnSearchAsync(string searchTerm, int searchVersion)
        {
            if (String.IsNullOrEmpty(searchTerm))
                return new TypeMemberItem[0];

            // A copy, since assemblies may be added while the search runs.
            var types = _assemblies.ToArray().SelectMany(assembly => _getIndex(assembly).GetAllTypes()).ToArray();
            var members = types.SelectMany(type => AssemblyIndex.GetTypeMembers(type).Where(member => !(member is Type)));
            return types.Concat(members)
                .Where(member => member.Name.IndexOf(searchTerm, StringComparison.InvariantCultureIgnoreCase) >= 0)
                .Select(member => new TypeMemberItem(member, MemberViewInfo.GetMemberViewInfo(member)))
                .ToArray();
        }
    }
}
