/*
 * Extends ScrollViewer with two dependency properties, ParallelContent and
 * IsParallelContentFrozen, and gives the control its own default style key. Its manipulation, key
 * and scroll overrides pass each event straight to ScrollViewer, so input and scrolling behave as
 * they do in the base control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melravik.Controls
{
    public class ParallelScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Registered with empty metadata, so ParallelContent is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty ParallelContentProperty =
            DependencyProperty.Register("ParallelContent", typeof(DependencyObject), typeof(ParallelScrollViewer),
                new UIPropertyMetadata());

        /// <summary>
        /// The metadata default makes IsParallelContentFrozen false until it is set.
        /// </summary>
        public static readonly DependencyProperty IsParallelContentFrozenProperty =
            DependencyProperty.Register("IsParallelContentFrozen", typeof(bool), typeof(ParallelScrollViewer),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up a theme style keyed by ParallelScrollViewer
        /// rather than reusing the one for ScrollViewer.
        /// </summary>
        static ParallelScrollViewer()
        {
            // Initialize the control's style/template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ParallelScrollViewer),
                new FrameworkPropertyMetadata(typeof(ParallelScrollViewer)));
        }

        public DependencyObject ParallelContent
        {
            get { return (DependencyObject)GetValue(ParallelContentProperty); }
            set { SetValue(ParallelContentProperty, value); }
        }

        public bool IsParallelContentFrozen
        {
            get { return (bool)GetValue(IsParallelContentFrozenProperty); }
            set { SetValue(IsParallelContentFrozenProperty, value); }
        }

        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            base.OnManipulationDelta(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);
        }
    }
}
