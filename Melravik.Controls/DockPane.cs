/*
 * Declares an items control whose default look comes from a theme style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls {
    public class DockPane : ItemsControl {
        static DockPane() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DockPane), new FrameworkPropertyMetadata(typeof(DockPane)));
        }
    }
}
