/*
 * Element collection typed to ToolRegion; only derived types can construct it, because its
 * constructor is protected.
 */
using System.Windows;

namespace Melravik.Controls
{
    public class ToolRegionCollection : TypedUIElementCollection<ToolRegion>
    {
        protected ToolRegionCollection(UIElement visualParent, FrameworkElement logicalParent) :
            base(visualParent, logicalParent)
        {
        }
    }
}
