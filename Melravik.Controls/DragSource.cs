/*
 * Decorator that starts a drag-and-drop operation from whatever it wraps once the left button is
 * held and the pointer has moved far enough. The press point is stored on left button down, and
 * each later move with the button still down is measured against it. When either axis reaches the
 * system minimum drag distance, Data is placed in a DataObject under DataFormat and handed to
 * DragDrop with AllowedEffects.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melravik.Controls
{
    public class DragSource : Decorator
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
                                    "Data",
                                    typeof(Object),
                                    typeof(DragSource),
                                    new PropertyMetadata(null));

        public static readonly DependencyProperty DataFormatProperty = DependencyProperty.Register(
                                    "DataFormat",
                                    typeof(string),
                                    typeof(DragSource),
                                    new PropertyMetadata(null));

        /// <summary>
        /// Defaults to Copy, so a drop target that accepts only Move sees no permitted effect
        /// unless this is changed.
        /// </summary>
        public static readonly DependencyProperty AllowedEffectsProperty = DependencyProperty.Register(
                                    "AllowedEffects",
                                    typeof(DragDropEffects),
                                    typeof(DragSource),
                                    new PropertyMetadata(DragDropEffects.Copy));

        static DragSource()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragSource), new FrameworkPropertyMetadata(typeof(DragSource)));
        }

        public Object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public string DataFormat
        {
            get { return (string)GetValue(DataFormatProperty); }
            set { SetValue(DataFormatProperty, value); }
        }
        
        public DragDropEffects AllowedEffects
        {
            get { return (DragDropEffects)GetValue(AllowedEffectsProperty); }
            set { SetValue(AllowedEffectsProperty, value); }
        }

        /// <summary>
        /// Set only by OnMouseLeftButtonDown; OnMouseMove compares every move against it, in this
        /// element's coordinates.
        /// </summary>
        Point _mouseDownPoint;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _mouseDownPoint = e.GetPosition(this);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(this);

                double xOffsetFromMouseDown = Math.Abs(position.X - _mouseDownPoint.X);
                double yOffsetFromMouseDown = Math.Abs(position.Y - _mouseDownPoint.Y);

                // Either axis alone is enough: with a threshold of 4, moving 3 across and 5 down
                // counts as a drag because the vertical offset reaches 4.
                bool didDrag = xOffsetFromMouseDown >= SystemParameters.MinimumHorizontalDragDistance
                                || yOffsetFromMouseDown >= SystemParameters.MinimumVerticalDragDistance;

                if (didDrag)
                {
                    DataObject dataObject = new DataObject();
                    dataObject.SetData(DataFormat, Data);

                    // DoDragDrop does not return until the drop finishes or is cancelled, and its
                    // returned effect is ignored here.
                    DragDrop.DoDragDrop(this, dataObject, AllowedEffects); 
                }
            }
            base.OnMouseMove(e);
        }
    }
}
