/*
 * An items control that keys its default style to its own type and wraps each item that is not
 * already a TreeGraphNode in a new TreeGraphNode container.
 */
using System.Windows;

namespace Melravik.Controls
{
    public class TreeGraphControl : EnhancedTreeView
    {
        static TreeGraphControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeGraphControl), new FrameworkPropertyMetadata(typeof(TreeGraphControl)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeGraphNode();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeGraphNode;
        }
    }
}
