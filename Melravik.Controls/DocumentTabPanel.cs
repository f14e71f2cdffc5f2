/*
 * A virtualizing stack panel for document tabs; it lays its items out horizontally by default
 * instead of vertically and looks up a default style keyed to its own type.
 */
namespace Melravik.Controls {
    using System.Windows;
    using System.Windows.Controls;

    public class DocumentTabPanel : VirtualizingStackPanel {
        static DocumentTabPanel() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DocumentTabPanel),
                new FrameworkPropertyMetadata(typeof(DocumentTabPanel)));
            OrientationProperty.OverrideMetadata(typeof(DocumentTabPanel),
                new FrameworkPropertyMetadata(Orientation.Horizontal));
        }
    }
}
