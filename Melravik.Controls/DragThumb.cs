namespace Melravik.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Control that enables dragging.
    /// </summary>
    public class DragThumb : Decorator {
        /// <summary>
        /// Identifies the Dragging routed event.
        /// </summary>
        public static readonly RoutedEvent DraggingEvent = EventManager.RegisterRoutedEvent(
            "Dragging", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DragThumb));

        /// <summary>
        /// Initializes the <see cref="DragThumb"/> class.
        /// </summary>
        static DragThumb() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragThumb),
                new FrameworkPropertyMetadata(typeof(DragThumb)));
        }

        /// <summary>
        /// Raises the <see cref="UIElement.MouseLeftButtonDown"/> routed event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            // Start point for measuring whether the pointer has moved far enough to begin a drag.
            _mouseDownPoint = e.GetPosition(this);
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Raises the <see cref="UIElement.MouseMove"/> routed event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseMove(MouseEventArgs e) {
            if ((e.LeftButton == MouseButtonState.Pressed)) {
                Point currentPoint = e.GetPosition(this);
                double dx = currentPoint.X - _mouseDownPoint.X;
                double dy = currentPoint.Y - _mouseDownPoint.Y;

                // Drag starts once either axis passes the system minimum drag distance. Dragging
                // is raised on every later move while the button stays down.
                if (Math.Abs(dx) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(dy) >= SystemParameters.MinimumVerticalDragDistance) {
                    var args = new RoutedEventArgs(DraggingEvent);
                    this.RaiseEvent(args);
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Point where mouse left button was pressed.
        /// </summary>
        private Point _mouseDownPoint;
    }
}
