/*
 * Declares a tool region as a plain FrameworkElement with no layout or rendering code of its own,
 * only three dependency properties: Orientation, defaulting to Horizontal; Size, defaulting to
 * 0.0; and Dock, defaulting to Left.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    public class ToolRegion : FrameworkElement
    {
        #region FIELDS
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ToolRegion),
            new UIPropertyMetadata(Orientation.Horizontal));
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(Double), typeof(ToolRegion), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty DockProperty =
            DependencyProperty.Register("Dock", typeof(Dock), typeof(ToolRegion), new UIPropertyMetadata(Dock.Left));
        #endregion

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            // Only the CLR setter is internal; the property is registered as writable, so SetValue
            // with OrientationProperty still works from outside the assembly.
            internal set { SetValue(OrientationProperty, value); }
        }

        public Double Size
        {
            get { return (Double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
        public Dock Dock
        {
            get { return (Dock)GetValue(DockProperty); }
            set { SetValue(DockProperty, value); }
        }
    }
}
