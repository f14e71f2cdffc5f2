/*
 * Sets IsExpanded through the item's Dispatcher and blocks until that is done, so code on worker
 * threads can expand tree items.
 */
using System;
using System.Windows.Controls;

namespace Melravik.Controls
{
    internal static class TreeViewItemExtensions
    {
        public static void DispatchSetIsExpanded(this TreeViewItem treeViewItem, Boolean isExpanded)
        {
            treeViewItem.Dispatcher.Invoke(new Action(() => treeViewItem.IsExpanded = isExpanded));
        }
    }
}
