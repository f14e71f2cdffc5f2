using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    /// <summary>
    /// A UIElementCollection meant to hold elements of type T.
    /// </summary>
    public class TypedUIElementCollection<T> : UIElementCollection where T : UIElement
    {
        public TypedUIElementCollection(UIElement visualParent, FrameworkElement logicalParent)
            : base(visualParent, logicalParent)
        {
        }
    }
}
