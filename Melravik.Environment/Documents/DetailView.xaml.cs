using System.Windows.Controls;

namespace Melravik.Environment.Documents
{
    /// <summary>
    /// The view of a DetailViewModel.
    /// </summary>
    public partial class DetailView : UserControl
    {
        public DetailView()
        {
            InitializeComponent();
        }
    }
}
