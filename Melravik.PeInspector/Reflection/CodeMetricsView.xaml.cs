using System.Windows.Controls;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The view of a CodeMetricsViewModel.
    /// </summary>
    public partial class CodeMetricsView : UserControl
    {
        public CodeMetricsView()
        {
            InitializeComponent();
        }
    }
}
