/*
 * Routed event arguments that carry nothing beyond what RoutedEventArgs provides.
 */
using System.Windows;

namespace Melravik.Controls
{
    public class DocumentItemDragStartEventArgs : RoutedEventArgs
    {
        public DocumentItemDragStartEventArgs()
        {
        }
    }
}
