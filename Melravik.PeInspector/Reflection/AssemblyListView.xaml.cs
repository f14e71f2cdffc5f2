using System.Windows;
using System.Windows.Controls;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The view of an AssemblyListDocumentViewModel.
    /// </summary>
    public partial class AssemblyListView : UserControl
    {
        public AssemblyListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// TreeView.SelectedItem cannot be bound, so the selection is passed on here.
        /// </summary>
        private void TypeTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var document = DataContext as AssemblyListDocumentViewModel;
            if (document != null)
                document.TypeTreeViewModel.SelectedNode = e.NewValue as TreeNodeViewModel;
        }

        /// <summary>
        /// A node selected by navigation is scrolled into view.
        /// </summary>
        private void TypeTree_ItemSelected(object sender, RoutedEventArgs e)
        {
            ((TreeViewItem)e.OriginalSource).BringIntoView();
        }
    }
}
