/*
 * A Grid subclass whose only code makes WPF look up a default style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    public class SplitPanel : Grid
    {
        static SplitPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitPanel), new FrameworkPropertyMetadata(typeof(SplitPanel)));
        }
    }
}
