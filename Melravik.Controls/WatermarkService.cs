/*
 * Provides the WatermarkContent attached property. Setting it on a FrameworkElement adds a
 * WatermarkAdorner to the element's adorner layer. If the element is not loaded yet, this waits
 * for its first Loaded event. Later changes of the content do not add another adorner.
 */
using System.Windows;
using System.Windows.Documents;

namespace Melravik.Controls
{
    /// <summary>
    /// Attached WatermarkContent: once the element is loaded, a WatermarkAdorner shows the content
    /// over it.
    /// </summary>
    public static class WatermarkService
    {
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.RegisterAttached("WatermarkContent", typeof(object), typeof(WatermarkService),
            new FrameworkPropertyMetadata(null, OnWatermarkContentChanged));

        public static object GetWatermarkContent(DependencyObject element)
        {
            return element.GetValue(WatermarkContentProperty);
        }

        public static void SetWatermarkContent(DependencyObject element, object value)
        {
            element.SetValue(WatermarkContentProperty, value);
        }

        private static void OnWatermarkContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The adorner binds to the property, so it is added once, with the first value.
            var element = d as FrameworkElement;
            // Non-framework elements are ignored, and a non-null old value means an adorner was
            // already added or scheduled.
            if (element == null || e.OldValue != null)
                return;

            if (element.IsLoaded)
                AddAdorner(element);
            else
                element.Loaded += Element_Loaded;
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // Unsubscribing first makes this a one-time handler, so an element that is reloaded
            // does not get a second adorner.
            element.Loaded -= Element_Loaded;
            AddAdorner(element);
        }

        private static void AddAdorner(UIElement element)
        {
            var layer = AdornerLayer.GetAdornerLayer(element);
            // An element with no adorner layer above it gets no watermark, and no error is raised.
            if (layer != null)
                layer.Add(new WatermarkAdorner(element));
        }
    }
}
