/*
 * Attaching a DropBehavior subscribes static handlers for DragEnter, DragOver and Drop. Each
 * handler looks up the behavior instance through the attached property on the sender and calls its
 * virtual hook. The default hooks do nothing, so a subclass overrides only the events it needs.
 */
using System.Windows;

namespace Melravik
{
    /// <summary>
    /// Makes the element it is attached to a drop target: DragEnter and DragOver reach OnDragOver,
    /// Drop reaches OnDrop. Clearing the attached property unhooks them.
    /// </summary>
    public abstract class DropBehavior
    {
        public static readonly DependencyProperty BehaviorProperty = DependencyProperty.RegisterAttached(
            "Behavior", typeof(DropBehavior), typeof(DropBehavior), new PropertyMetadata(null, OnBehaviorChanged));

        public static DropBehavior GetBehavior(DependencyObject element)
        {
            return (DropBehavior)element.GetValue(BehaviorProperty);
        }

        public static void SetBehavior(DependencyObject element, DropBehavior value)
        {
            element.SetValue(BehaviorProperty, value);
        }

        /// <summary>
        /// Receives both DragEnter and DragOver. The event args are passed through, so an override
        /// can set Effects or Handled on them.
        /// </summary>
        protected virtual void OnDragOver(FrameworkElement element, DragEventArgs e)
        {
        }

        protected virtual void OnDrop(FrameworkElement element, DragEventArgs e)
        {
        }

        /// <summary>
        /// Only FrameworkElements take part. AllowDrop is set to true on attach, and clearing the
        /// property unhooks the events without touching AllowDrop.
        /// </summary>
        private static void OnBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
                return;

            element.DragEnter -= OnElementDragOver;
            element.DragOver -= OnElementDragOver;
            element.Drop -= OnElementDrop;
            if (e.NewValue != null)
            {
                element.AllowDrop = true;
                element.DragEnter += OnElementDragOver;
                element.DragOver += OnElementDragOver;
                element.Drop += OnElementDrop;
            }
        }

        private static void OnElementDragOver(object sender, DragEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // GetBehavior is non-null here because the handlers are removed whenever the property
            // is set to null.
            GetBehavior(element).OnDragOver(element, e);
        }

        private static void OnElementDrop(object sender, DragEventArgs e)
        {
            var element = (FrameworkElement)sender;
            GetBehavior(element).OnDrop(element, e);
        }
    }
}
