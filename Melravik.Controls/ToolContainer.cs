using System.Windows.Controls;

namespace Melravik.Controls
{
    /// <summary>
    /// Wraps a tool window.
    /// </summary>
    public class ToolContainer : Decorator
    {
        /// <summary>
        /// Adds no behaviour to Decorator; it holds a single child.
        /// </summary>
        public ToolContainer()
        {

        }
    }
}
