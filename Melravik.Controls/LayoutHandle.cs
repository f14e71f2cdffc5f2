/*
 * Turns a Thumb's drag deltas into changes to a target element's Canvas position and size.
 * LayoutTarget is the element, and Behavior selects moving or the edge or corner to drag. The
 * target can opt out of resizing through the attached Resizable property, which defaults to true.
 * Left and top edges shift the position and shrink the size by the same amount, so the opposite
 * edge stays put.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melravik.Controls
{
    /// <summary>
    /// A thumb that moves or resizes its LayoutTarget on a Canvas, as its Behavior says.
    /// </summary>
    public class LayoutHandle : Thumb
    {
        /// <summary>
        /// Attached to the target, not the handle; it is read only for the resize behaviors, so a
        /// target with Resizable false can still be moved.
        /// </summary>
        public static readonly DependencyProperty ResizableProperty =
            DependencyProperty.RegisterAttached("Resizable", typeof(bool), typeof(LayoutHandle), new UIPropertyMetadata(true));

        public static readonly DependencyProperty LayoutTargetProperty =
            DependencyProperty.Register("LayoutTarget", typeof(FrameworkElement), typeof(LayoutHandle), new UIPropertyMetadata(null));

        public static readonly DependencyProperty BehaviorProperty =
            DependencyProperty.Register("Behavior", typeof(LayoutHandleBehavior), typeof(LayoutHandle), new UIPropertyMetadata(LayoutHandleBehavior.None));

        public LayoutHandle()
        {
            DragDelta += LayoutHandle_DragDelta;
        }

        public FrameworkElement LayoutTarget
        {
            get { return (FrameworkElement)GetValue(LayoutTargetProperty); }
            set { SetValue(LayoutTargetProperty, value); }
        }

        public LayoutHandleBehavior Behavior
        {
            get { return (LayoutHandleBehavior)GetValue(BehaviorProperty); }
            set { SetValue(BehaviorProperty, value); }
        }

        private void LayoutHandle_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var target = LayoutTarget;
            var behavior = Behavior;
            // Without a target, or with Behavior None, drags do nothing.
            if (target == null || behavior == LayoutHandleBehavior.None)
                return;

            if (behavior == LayoutHandleBehavior.Move)
            {
                // An unset Canvas.Left or Top counts as 0, so the first move starts from the
                // origin instead of NaN.
                Canvas.SetLeft(target, Position(Canvas.GetLeft(target)) + e.HorizontalChange);
                Canvas.SetTop(target, Position(Canvas.GetTop(target)) + e.VerticalChange);
                return;
            }

            if (!(bool)target.GetValue(ResizableProperty))
                return;

            // Sizes start from ActualWidth and ActualHeight, so a target without an explicit Width
            // or Height still resizes from its rendered size.
            double width = target.ActualWidth, height = target.ActualHeight;
            if (behavior == LayoutHandleBehavior.Left || behavior == LayoutHandleBehavior.TopLeft || behavior == LayoutHandleBehavior.BottomLeft)
            {
                // The left edge may move right only until the width reaches MinWidth. Example:
                // width 200, MinWidth 50, drag +180 gives change 150, so Left grows by 150 and
                // Width becomes 50. A negative drag widens the element.
                double change = Math.Min(e.HorizontalChange, width - target.MinWidth);
                Canvas.SetLeft(target, Position(Canvas.GetLeft(target)) + change);
                target.Width = width - change;
            }
            if (behavior == LayoutHandleBehavior.Right || behavior == LayoutHandleBehavior.TopRight || behavior == LayoutHandleBehavior.BottomRight)
                target.Width = Math.Max(target.MinWidth, width + e.HorizontalChange);
            if (behavior == LayoutHandleBehavior.Top || behavior == LayoutHandleBehavior.TopLeft || behavior == LayoutHandleBehavior.TopRight)
            {
                // Same clamping as the left edge: Top moves down by at most Height minus
                // MinHeight.
                double change = Math.Min(e.VerticalChange, height - target.MinHeight);
                Canvas.SetTop(target, Position(Canvas.GetTop(target)) + change);
                target.Height = height - change;
            }
            if (behavior == LayoutHandleBehavior.Bottom || behavior == LayoutHandleBehavior.BottomLeft || behavior == LayoutHandleBehavior.BottomRight)
                target.Height = Math.Max(target.MinHeight, height + e.VerticalChange);
        }

        private static double Position(double value)
        {
            // Canvas.Left and Top are NaN when unset, which places the element at 0.
            return double.IsNaN(value) ? 0 : value;
        }
    }
}
