using System.Collections.ObjectModel;
using Melravik.Environment;
using Melravik.Environment.Documents;
using Melravik.PeInspector.Reflection;

namespace Melravik.PeInspector
{
    /// <summary>
    /// A navigation document with a tree beside its detail: selecting a node navigates to the
    /// node's target.
    /// </summary>
    [ViewType(typeof(TreeDocumentView))]
    internal class TreeDocumentViewModel : NavigationDocumentViewModel
    {
        private TreeNodeViewModel _selectedNode;

        public TreeDocumentViewModel()
        {
            HeaderNodes = new ObservableCollection<TreeNodeViewModel>();
        }

        /// <summary>
        /// The root nodes of the tree.
        /// </summary>
        public ObservableCollection<TreeNodeViewModel> HeaderNodes { get; private set; }

        public TreeNodeViewModel SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                _selectedNode = value;
                // Clearing the selection navigates to null, which does nothing, so the current
                // detail stays shown.
                NavigateTo(value == null ? null : value.Target);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A target that is no detail itself (such as an error document) is shown as the content
        /// of a detail headed by its text.
        /// </summary>
        protected override DetailViewModel GetDetailViewModelFor(object obj, NavigationContext navigationContext)
        {
            DetailViewModel detail = base.GetDetailViewModelFor(obj, navigationContext);
            if (detail == null && obj != null)
                detail = new DetailViewModel(navigationContext, obj, UiString.FromString(obj.ToString()));
            return detail;
        }
    }
}
