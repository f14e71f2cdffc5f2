using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Melravik.Controls
{
    /// <summary>
    /// Expands a tree view one level at a time down to treeNode, then passes the final container to
    /// OnSelectionComplete. treeNode and treeView must be set before calling Select.
    /// </summary>
    internal class TreeNodeSelector
    {
        internal ITreeNode treeNode;
        internal EnhancedTreeView treeView;

        Stack<ITreeNode> nodeStack;
        TreeViewItem container;

		bool _cancel;

		/// <summary>
		/// The flag is checked on entry to Walk, so a walk already waiting or queued stops at its
		/// next step.
		/// </summary>
		internal void Cancel()
		{
			_cancel = true;
		}
		public event EventHandler Complete;


		private void Walk()
		{
			if (_cancel)
			{
				return;
			}

			// Find the next container in the chain.
			treeNode = nodeStack.Pop();

			TreeViewItem selectedItemContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromItem(treeNode);
			if (selectedItemContainer != null)
			{
				// If we are not at the last item (item to select) we need to move on to the
				// next tree level.
				container = selectedItemContainer;
				// The next level's containers may not exist until this item is expanded, so the
				// next step is queued on the dispatcher rather than run directly.
				if (nodeStack.Count > 0)
				{
					container.DispatchSetIsExpanded(true);
					// dispatch back to UI thread.
					this.treeView.Dispatcher.BeginInvoke((Action)this.Walk, DispatcherPriority.DataBind);
				}
				else
				{
					treeView.Dispatcher.Invoke((Action)(() => treeView.OnSelectionComplete(container)));
				}
			}
			else 
			{
				// If the generator status is not complete, we need to back out this item from the
				// node stack, and wait for the generator to report a status change before trying
				// to select this item. Once the graph is complete select that item and all items
				// in the stack.
				if (container.ItemContainerGenerator.Status == GeneratorStatus.NotStarted ||
					container.ItemContainerGenerator.Status == GeneratorStatus.GeneratingContainers)
				{
					// Put the node back on the stack and wait for containers to be generated.
					nodeStack.Push(treeNode);

					container.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
				}
				else
				{
					// Sufficient containers have been generated, and we do not have
					// the next container in our selection chain.
				}
			}
		}
		/// <summary>
		/// The handler unsubscribes itself, so each wait resumes the walk exactly once.
		/// </summary>
		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			container.ItemContainerGenerator.StatusChanged -= this.ItemContainerGenerator_StatusChanged;

			System.Threading.Tasks.Task.Factory.StartNew(this.Walk);
		}
        public void Select()
        {
            nodeStack = new Stack<ITreeNode>();
            // Pushes the node and each ancestor, so the root is popped first. For root > A > B the
            // pops are root, then A, then B.
            while (treeNode != null)
            {
                nodeStack.Push(treeNode);
                treeNode = treeNode.Parent;
            }
            treeNode = nodeStack.Pop();
            StartFromRoot();
        }

        private void StartFromRoot()
        {
            container = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(treeNode);
            // The walk starts only when the root container exists and the target lies below the
            // root.
            if (container != null && nodeStack.Count > 0)
            {
                container.DispatchSetIsExpanded(true);
                System.Threading.Tasks.Task.Factory.StartNew(this.Walk);
            }
            else if (container != null)
            {
                treeView.OnSelectionComplete(container);
            }
            else if (treeView.ItemContainerGenerator.Status == GeneratorStatus.NotStarted ||
                treeView.ItemContainerGenerator.Status == GeneratorStatus.GeneratingContainers)
            {
                treeView.ItemContainerGenerator.StatusChanged += this.TreeViewGenerator_StatusChanged;
            }
        }

        private void TreeViewGenerator_StatusChanged(object sender, EventArgs e)
        {
            treeView.ItemContainerGenerator.StatusChanged -= this.TreeViewGenerator_StatusChanged;
            if (_cancel)
            {
                return;
            }
            StartFromRoot();
        }
    }
}
