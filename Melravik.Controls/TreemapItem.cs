/*
 * Tree view item that carries a size for treemap layout. A leaf reports its LeafSize, and a branch
 * reports the sum of the BranchSize values of its generated child containers. The sum is
 * recomputed when items change, when container generation status changes, and when LeafSize
 * changes. Storing a new BranchSize makes the parent item re-sum, so each change climbs to the
 * root.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    public class TreemapItem : TreeViewItem
    {
        /// <summary>
        /// Defaults to 1, so an item with no LeafSize set counts as one unit; changing it re-sums
        /// this item.
        /// </summary>
        public static readonly DependencyProperty LeafSizeProperty =
            DependencyProperty.Register("LeafSize", typeof(float),
            typeof(TreemapItem),
            new FrameworkPropertyMetadata(1f, OnLeafSizeChanged));

        private static readonly DependencyPropertyKey IsLeafPropertyKey =
            DependencyProperty.RegisterReadOnly("IsLeaf", typeof(bool),
            typeof(TreemapItem),
            new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty IsLeafProperty = IsLeafPropertyKey.DependencyProperty;

        /// <summary>
        /// Backing store for BranchSize, internal so other code in the assembly reads it directly
        /// without GetValue.
        /// </summary>
        internal float _branchSize;

        static TreemapItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreemapItem), new FrameworkPropertyMetadata(typeof(TreemapItem)));
        }

        public TreemapItem()
        {
            // Child containers may not exist yet when items change, so this later pass picks up
            // the sizes the first pass skipped.
            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            RecalculateBranchSize();
        }

        /// <summary>
        /// Makes generated children TreemapItems, so their BranchSize can be found and summed.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride() => new TreemapItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreemapItem;

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            RecalculateBranchSize();
        }

        private void RecalculateBranchSize()
        {
            IsLeaf = !HasItems;
            if (IsLeaf) BranchSize = LeafSize;
            else
            {
                float size = 0;
                foreach (object item in Items)
                {
                    TreemapItem child;
                    // Items without a generated TreemapItem container add nothing: children of
                    // LeafSize 1, 2 and 3, with only the first two generated, sum to 3 until the
                    // generator reports again, then to 6.
                    if ((child = ItemContainerGenerator.ContainerFromItem(item) as TreemapItem) == null) continue;
                    size += child.BranchSize;
                }
                BranchSize = size;
            }
        }

        public float LeafSize
        {
            get { return (float)GetValue(LeafSizeProperty); }
            set { SetValue(LeafSizeProperty, value); }
        }
        private static void OnLeafSizeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) => ((TreemapItem)target).OnLeafSizeChanged(e);
        private void OnLeafSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            RecalculateBranchSize();
        }

        /// <summary>
        /// Indicates whether this node is a leaf (has no child items).
        /// </summary>
        public bool IsLeaf
        {
            get { return (bool)GetValue(IsLeafProperty); }
            private set { SetValue(IsLeafPropertyKey, value); }
        }

        /// <summary>
        /// Gets the size computed as sum of all child tree nodes in their <see cref="BranchSize"/> properties
        /// or <see cref="LeafSize"/> when <see cref="IsLeaf"/>.
        /// </summary>
        public float BranchSize
        {
            get { return _branchSize; }
            // Setting this asks the parent TreemapItem to re-sum so sizes propagate upward.
            private set
            {
                _branchSize = value;
                // There is no equality check, so every set re-sums the parent, which sets the
                // parent's BranchSize in turn; propagation stops at the first owner that is not a
                // TreemapItem.
                var parent = ItemsControlFromItemContainer(this);
                if (parent is TreemapItem item) item.RecalculateBranchSize();
            }
        }
        private static void OnBranchSizeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) => ((TreemapItem)target).OnBranchSizeChanged(e);
        protected virtual void OnBranchSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            var parent = ItemsControlFromItemContainer(this);
            if (parent is TreemapItem item) item.RecalculateBranchSize();
        }
    }
}
