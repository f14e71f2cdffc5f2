/*
 * Lays out children at absolute positions given by an attached Center point, so each child's
 * desired size is centered on that point but clamped so it never starts left of or above the
 * panel's origin. Measure and arrange both walk the children in order. Arrange then writes the
 * clamped center into a read-only ActualCenter attached property, so callers can read where each
 * child really landed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melravik.PeInspector.Sandbox
{
    public class DiagramPanel : Panel
    {
        public static readonly DependencyProperty CenterProperty;
        public static readonly DependencyPropertyKey ActualCenterPropertyKey;
        public static readonly DependencyProperty ActualCenterProperty;

        static DiagramPanel()
        {
            // AffectsParentMeasure and AffectsParentArrange make any change to a child's Center
            // re-run this panel's measure and arrange passes.
            DiagramPanel.CenterProperty = DependencyProperty.RegisterAttached(
                "Center",
                typeof(Point),
                typeof(DiagramPanel),
                new FrameworkPropertyMetadata(new Point(),
                        FrameworkPropertyMetadataOptions.AffectsParentMeasure
                        | FrameworkPropertyMetadataOptions.AffectsParentArrange
                        ));
            // Registered read-only, so only code holding the key (here SetActualCenter) can write
            // it; everyone else reads it through ActualCenterProperty.
            DiagramPanel.ActualCenterPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
                "ActualCenter",
                typeof(Point),
                typeof(DiagramPanel),
                new PropertyMetadata(new Point()));
            DiagramPanel.ActualCenterProperty = DiagramPanel.ActualCenterPropertyKey.DependencyProperty;

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DiagramPanel),
                new FrameworkPropertyMetadata(typeof(DiagramPanel)));
        }

        public static Point GetCenter(DependencyObject obj)
        {
            return (Point)obj.GetValue(DiagramPanel.CenterProperty);
        }

        public static void SetCenter(DependencyObject obj, Point value)
        {
            obj.SetValue(DiagramPanel.CenterProperty, value);
        }

        public static Point GetActualCenter(DependencyObject obj)
        {
            return (Point)obj.GetValue(DiagramPanel.ActualCenterProperty);
        }

        private static void SetActualCenter(DependencyObject obj, Point value)
        {
            obj.SetValue(DiagramPanel.ActualCenterPropertyKey, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size maxSize = new Size();

            foreach (UIElement child in this.Children)
            {
                var center = GetCenter(child);

                // Each child is offered the whole available size; its position does not limit the
                // space it may ask for.
                child.Measure(availableSize);

                var size = child.DesiredSize;
                // Matches the clamping in ArrangeOverride. A 40-wide child centered at X=100 needs
                // 120. One centered at X=10 would start at -10, is clamped to 0, and needs only
                // its own 40.
                maxSize.Width = Math.Max(maxSize.Width, Math.Max(size.Width, size.Width / 2 + center.X));
                maxSize.Height = Math.Max(maxSize.Height, Math.Max(size.Height, size.Height / 2 + center.Y));
            }

            return maxSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size maxSize = new Size();

            foreach (UIElement child in this.Children)
            {
                var center = GetCenter(child);
                var size = child.DesiredSize;
                // Clamping at 0 shifts children that would cross the top or left edge, so for
                // those the actual center differs from Center.
                var bounds = new Rect(
                    Math.Max(0, center.X - size.Width / 2),
                    Math.Max(0, center.Y - size.Height / 2), size.Width, size.Height);
                child.Arrange(bounds);
                SetActualCenter(child,
                    new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2));
                maxSize.Width = Math.Max(maxSize.Width, bounds.Right);
                maxSize.Height = Math.Max(maxSize.Height, bounds.Bottom);
            }

            // Reports at least the size the parent offered, or more when children extend past it.
            maxSize = new Size(
                Math.Max(maxSize.Width, finalSize.Width),
                Math.Max(maxSize.Height, finalSize.Height));
            return maxSize;
        }
    }
}
