/*
 * Selector whose item containers are DiagramItem elements. On each selection change it asks the
 * newly selected item's container for focus and scrolls that container into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Melravik.Controls
{
    public class DiagramControl : Selector
    {
        static DiagramControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagramControl), new FrameworkPropertyMetadata(typeof(DiagramControl)));
            // The control is not focusable itself but is a focus scope, so focus rests on its
            // items and logical focus inside it is tracked apart from the window's.
            UIElement.FocusableProperty.OverrideMetadata(typeof(DiagramControl), new FrameworkPropertyMetadata(false));
            FocusManager.IsFocusScopeProperty.OverrideMetadata(typeof(DiagramControl), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Returns a new instance of <see cref="DiagramItem"/>.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var item = new DiagramItem();
            return item;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DiagramItem;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Only the first added item is handled. If its container has not been generated,
            // ContainerFromItem returns null and nothing happens.
            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0];
                var container = ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                if (container != null)
                {
                    container.Focus();
                    container.BringIntoView();
                }
            }
        }
    }
}
