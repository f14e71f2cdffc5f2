using System.Windows.Controls;

namespace Melravik.Environment.Hosting
{
    /// <summary>
    /// The view of the OptionsViewModel.
    /// </summary>
    public partial class OptionsView : UserControl
    {
        public OptionsView()
        {
            InitializeComponent();
        }
    }
}
