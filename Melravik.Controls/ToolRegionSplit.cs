/*
 * Items control with a single extra dependency property, Size, a Double that defaults to 0.0; it
 * adds no other behavior to ItemsControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    public class ToolRegionSplit : ItemsControl
    {
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(Double), typeof(ToolRegionSplit), new UIPropertyMetadata(0.0));

        public Double Size
        {
            get { return (Double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
    }
}
