using System.Windows.Controls;

namespace Melravik.Environment.Documents
{
    /// <summary>
    /// The view of a TabbedDetailViewModel.
    /// </summary>
    public partial class TabbedDetailView : UserControl
    {
        public TabbedDetailView()
        {
            InitializeComponent();
        }
    }
}
