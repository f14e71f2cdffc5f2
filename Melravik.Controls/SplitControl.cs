/*
 * A Selector subclass whose only code makes WPF look up a default style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Melravik.Controls
{
    public class SplitControl : Selector
    {
        static SplitControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitControl), new FrameworkPropertyMetadata(typeof(SplitControl)));
        }
    }
}
