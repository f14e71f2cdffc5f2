using System.Windows.Controls;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The view of a DependencyGraphsViewModel.
    /// </summary>
    public partial class DependencyGraphsView : UserControl
    {
        public DependencyGraphsView()
        {
            InitializeComponent();
        }
    }
}
