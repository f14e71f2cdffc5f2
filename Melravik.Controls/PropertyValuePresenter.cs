using System.Windows.Controls;

namespace Melravik.Controls
{
    /// <summary>
    /// Template part of PropertyViewItem that holds the value display or its editor.
    /// </summary>
    public class PropertyValuePresenter : Decorator
    {
    }
}
