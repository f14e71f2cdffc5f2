/*
 * List box whose item containers are PropertyViewItem controls, with a default style looked up
 * under its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    internal class PropertyListBox : ListBox
    {
        static PropertyListBox()
        {
            // Without this override, the default style would be looked up under ListBox instead of
            // this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyListBox),
                                                                      new FrameworkPropertyMetadata(
                                                                          typeof(PropertyListBox)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PropertyViewItem();
        }

        /// <summary>
        /// Items that are already PropertyViewItem instances are shown directly without an extra
        /// wrapper.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is PropertyViewItem);
        }
    }
}
