/*
 * A TreeViewItem subclass that keys its default style to its own type, and whose render override
 * adds nothing beyond the base rendering.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    public class TreeGraphNode : TreeViewItem
    {
        static TreeGraphNode()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeGraphNode), new FrameworkPropertyMetadata(typeof(TreeGraphNode)));
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

    }
}
