/*
 * Describes a connection as an element that carries a Pen in Stroke and an arbitrary TargetItem
 * object, both defaulting to null, and registers its own default style key.
 */
using System.Windows.Media;
using System.Windows;

namespace Melravik.Controls
{
	public class Connector : FrameworkElement
	{
		public static readonly DependencyProperty StrokeProperty =
			DependencyProperty.Register("Stroke", typeof(Pen), typeof(Connector),
			new UIPropertyMetadata(null));

        public static readonly DependencyProperty TargetItemProperty =
            DependencyProperty.Register("TargetItem", typeof(object), typeof(Connector),
            new UIPropertyMetadata(null));

		static Connector()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Connector),
				new FrameworkPropertyMetadata(typeof(Connector)));
		}

		public Pen Stroke
		{
			get { return (Pen)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

        public object TargetItem
        {
            get { return GetValue(TargetItemProperty); }
            set { SetValue(TargetItemProperty, value); }
        }

        /// <summary>
        /// Internal field, so other types in this assembly can assign it; this class neither reads
        /// nor sets it.
        /// </summary>
        internal Geometry geometry;
	}
}
