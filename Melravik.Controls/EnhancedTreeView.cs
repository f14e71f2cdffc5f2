/*
 * A TreeView that drives selection both ways. When the user selects an item, OnSelectedItemChanged
 * copies the item into SelectedNode under a guard flag. When SelectedNode is set from outside, the
 * change handler cancels any pending TreeNodeSelector and starts a new one for that node.
 * OnSelectionComplete selects a container and scrolls it into view. OnItemActivated climbs from a
 * container to the owning EnhancedTreeView and runs its ItemActivatedCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melravik.Controls
{
    /// <summary>
    /// Tree view whose containers are EnhancedTreeViewItems. Setting SelectedNode from outside
    /// expands the tree down to that node and selects it; ItemActivatedCommand runs on an item's
    /// activation with the item's DataContext.
    /// </summary>
    public class EnhancedTreeView : TreeView
    {
        /// <summary>
        /// Binds two-way by default, so a view model bound to SelectedNode also receives the user's
        /// selections.
        /// </summary>
        public static readonly DependencyProperty SelectedNodeProperty =
            DependencyProperty.Register("SelectedNode", typeof(ITreeNode), typeof(EnhancedTreeView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedNodeChanged));

        public static readonly DependencyProperty ItemActivatedCommandProperty =
            DependencyProperty.Register("ItemActivatedCommand", typeof(ICommand), typeof(EnhancedTreeView),
            new UIPropertyMetadata(null));

        /// <summary>
        /// The selection currently in progress for an externally set node; it is kept so that a
        /// newer request can cancel it.
        /// </summary>
        private TreeNodeSelector _selector;
        /// <summary>
        /// True only while OnSelectedItemChanged writes SelectedNode, so the change handler skips
        /// the selector for selections the user already made.
        /// </summary>
        private bool _isUserSelection;

        public ITreeNode SelectedNode
        {
            get { return (ITreeNode)GetValue(SelectedNodeProperty); }
            set { SetValue(SelectedNodeProperty, value); }
        }

        public ICommand ItemActivatedCommand
        {
            get { return (ICommand)GetValue(ItemActivatedCommandProperty); }
            set { SetValue(ItemActivatedCommandProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new EnhancedTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is EnhancedTreeViewItem;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // The guard is reset in finally, so an exception from a property-change callback
            // cannot leave later external assignments ignored.
            _isUserSelection = true;
            try
            {
                SelectedNode = SelectedItem as ITreeNode;
            }
            finally
            {
                _isUserSelection = false;
            }
        }

        private static void OnSelectedNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeView = (EnhancedTreeView)d;
            if (treeView._isUserSelection)
                return;

            // Only the newest request may finish, so an older pending selection is cancelled
            // before it is replaced; a null node simply cancels.
            if (treeView._selector != null)
                treeView._selector.Cancel();
            treeView._selector = null;

            var node = e.NewValue as ITreeNode;
            if (node != null)
            {
                treeView._selector = new TreeNodeSelector { treeNode = node, treeView = treeView };
                treeView._selector.Select();
            }
        }

        internal void OnSelectionComplete(TreeViewItem container)
        {
            // Setting IsSelected raises OnSelectedItemChanged, which writes the same node back to
            // SelectedNode under the guard rather than starting another selector.
            container.IsSelected = true;
            container.BringIntoView();
        }

        /// <summary>
        /// Runs ItemActivatedCommand of the tree view that owns the container.
        /// </summary>
        internal static void OnItemActivated(TreeViewItem container)
        {
            // For a nested item, ItemsControlFromItemContainer returns its parent TreeViewItem, so
            // the loop climbs one level per step until it reaches the tree view or runs out of
            // parents.
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
            while (owner != null && !(owner is EnhancedTreeView))
                owner = ItemsControl.ItemsControlFromItemContainer(owner);

            var command = owner == null ? null : ((EnhancedTreeView)owner).ItemActivatedCommand;
            // The container's DataContext is the command parameter, and the command runs only if
            // CanExecute accepts it.
            if (command != null && command.CanExecute(container.DataContext))
                command.Execute(container.DataContext);
        }
    }
}
