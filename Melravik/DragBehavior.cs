/*
 * Setting the attached Behavior property to a DragBehavior subclass hooks two static preview mouse
 * handlers on the element. The press handler stores the start point and the nearest
 * FrameworkElement under the pointer in the behavior instance. The move handler reads those values
 * back to decide when to call GetDataObject and DragDrop.DoDragDrop. Because the pending-drag
 * state is kept in instance fields, elements that share one behavior object also share one pending
 * drag.
 */
using System.Windows;
using System.Windows.Input;

namespace Melravik
{
    /// <summary>
    /// Starts drag-and-drop from the element it is attached to. A press of the left button
    /// remembers the element under the mouse; moving past the system drag distance asks
    /// GetDataObject for the data, and a non-null result starts the drag.
    /// </summary>
    public abstract class DragBehavior
    {
        /// <summary>
        /// The change callback subscribes the mouse handlers, so assigning this property is the
        /// only step needed to enable dragging.
        /// </summary>
        public static readonly DependencyProperty BehaviorProperty = DependencyProperty.RegisterAttached(
            "Behavior", typeof(DragBehavior), typeof(DragBehavior), new PropertyMetadata(null, OnBehaviorChanged));

        /// <summary>
        /// Stored relative to the attached element, the same coordinate space the move handler
        /// uses.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Null means no drag is pending. The move handler clears it once the threshold is crossed,
        /// so one press starts at most one drag.
        /// </summary>
        private FrameworkElement _startElement;

        public static DragBehavior GetBehavior(DependencyObject element)
        {
            return (DragBehavior)element.GetValue(BehaviorProperty);
        }

        public static void SetBehavior(DependencyObject element, DragBehavior value)
        {
            element.SetValue(BehaviorProperty, value);
        }

        /// <summary>
        /// Returns the data to drag from the element, or null when it cannot be dragged.
        /// </summary>
        public abstract IDataObject GetDataObject(FrameworkElement element, out DragDropEffects allowedEffects);

        /// <summary>
        /// Handlers are removed before they are added, so setting the property twice never
        /// subscribes twice, and setting it to null leaves the element unhooked. Objects that are
        /// not UIElements are ignored.
        /// </summary>
        private static void OnBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
                return;

            element.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= OnPreviewMouseMove;
            if (e.NewValue != null)
            {
                element.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                element.PreviewMouseMove += OnPreviewMouseMove;
            }
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var behavior = GetBehavior((DependencyObject)sender);
            behavior._startPoint = e.GetPosition((IInputElement)sender);
            // If no FrameworkElement ancestor exists, this stays null and the press never leads to
            // a drag.
            behavior._startElement = FindElement(e.OriginalSource as DependencyObject);
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var attached = (UIElement)sender;
            var behavior = GetBehavior(attached);
            // Moves without the left button held, or without a recorded start element, never start
            // a drag.
            if (e.LeftButton != MouseButtonState.Pressed || behavior._startElement == null)
                return;

            Vector distance = e.GetPosition(attached) - behavior._startPoint;
            // Dragging waits until either axis reaches its system minimum. With a minimum of 4 on
            // both axes, a move of (3, 3) returns here, while a move of (4, 0) goes on.
            if (System.Math.Abs(distance.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(distance.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            var element = behavior._startElement;
            // Cleared before GetDataObject runs, so a null result does not retry on later moves
            // before the next press.
            behavior._startElement = null;
            DragDropEffects effects;
            var data = behavior.GetDataObject(element, out effects);
            if (data != null)
                DragDrop.DoDragDrop(attached, data, effects);
        }

        /// <summary>
        /// Walks up from the hit element. It prefers the visual parent and falls back to the
        /// logical parent for nodes that have no visual parent. It returns the source itself when
        /// that is already a FrameworkElement, and null at the root.
        /// </summary>
        private static FrameworkElement FindElement(DependencyObject source)
        {
            while (source != null && !(source is FrameworkElement))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source) ?? LogicalTreeHelper.GetParent(source);
            return (FrameworkElement)source;
        }
    }
}
