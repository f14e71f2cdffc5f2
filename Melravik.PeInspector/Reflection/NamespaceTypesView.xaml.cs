using System.Windows.Controls;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The view of a NamespaceTypesViewModel.
    /// </summary>
    public partial class NamespaceTypesView : UserControl
    {
        public NamespaceTypesView()
        {
            InitializeComponent();
        }
    }
}
