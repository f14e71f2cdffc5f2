using System.Windows.Controls;

namespace Melravik.Environment.Documents
{
    /// <summary>
    /// The view of a DetailSurrogateViewModel.
    /// </summary>
    public partial class DetailSurrogateView : UserControl
    {
        public DetailSurrogateView()
        {
            InitializeComponent();
        }
    }
}
