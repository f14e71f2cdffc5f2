/*
 * Control that keeps its Canvas position and size matched to another element. Setting LayoutTarget
 * moves a LayoutUpdated subscription from the old target to the new one and syncs at once. Every
 * later layout pass of the target syncs again, copying Canvas.Left, Canvas.Top and the rendered
 * width and height.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    public class LayoutFrame : Control
    {
        #region Overrides

        /// <summary>
        /// Shares LayoutHandle's property through AddOwner, adding a change callback that runs only
        /// for this type.
        /// </summary>
        public static readonly DependencyProperty LayoutTargetProperty =
            LayoutHandle.LayoutTargetProperty.AddOwner(
                typeof(LayoutFrame), new UIPropertyMetadata(OnLayoutTargetChanged));

        static LayoutFrame()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LayoutFrame), 
                new FrameworkPropertyMetadata(typeof(LayoutFrame)));
        }

        #endregion

        public FrameworkElement LayoutTarget
        {
            get { return (FrameworkElement)GetValue(LayoutTargetProperty); }
            set { SetValue(LayoutTargetProperty, value); }
        }

        private static void OnLayoutTargetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutFrame)target).OnLayoutTargetChanged((FrameworkElement)e.OldValue, (FrameworkElement)e.NewValue);
        }

        protected virtual void OnLayoutTargetChanged(FrameworkElement oldTarget, FrameworkElement newTarget)
        {
            if (oldTarget != null)
            {
                // Detaching stops a replaced target from driving this frame, so only the current
                // target keeps it in sync.
                oldTarget.LayoutUpdated -= OnTargetLayoutUpdated;
            }

            if (newTarget != null)
            {
                newTarget.LayoutUpdated += OnTargetLayoutUpdated;
            }

            SyncLayoutWithTarget();
        }

        private void OnTargetLayoutUpdated(object sender, EventArgs e)
        {
            SyncLayoutWithTarget();
        }

        protected void SyncLayoutWithTarget()
        {
            var adornedElement = LayoutTarget;

            if (adornedElement != null)
            {
                Canvas.SetLeft(this, Canvas.GetLeft(adornedElement));
                Canvas.SetTop(this, Canvas.GetTop(adornedElement));
                // RenderSize is the arranged size, so the frame matches the target's actual size
                // even when the target's Width and Height are unset.
                this.Width = adornedElement.RenderSize.Width;
                this.Height = adornedElement.RenderSize.Height;
            }
        }
    }
}
