using System.Windows;

namespace Melravik.Controls
{
    /// <summary>
    /// The window that holds a document torn off from its tab group.
    /// </summary>
    public class FloatingWindow : Window
    {
    }
}
