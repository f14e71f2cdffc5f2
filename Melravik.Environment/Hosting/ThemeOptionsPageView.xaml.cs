using System.Windows.Controls;

namespace Melravik.Environment.Hosting
{
    /// <summary>
    /// The view of the ThemeOptionsPage.
    /// </summary>
    public partial class ThemeOptionsPageView : UserControl
    {
        public ThemeOptionsPageView()
        {
            InitializeComponent();
        }
    }
}
