using System.Windows.Controls;

namespace Melravik.Environment.Documents
{
    /// <summary>
    /// The view of an ErrorDocumentViewModel.
    /// </summary>
    public partial class ErrorDocumentView : UserControl
    {
        public ErrorDocumentView()
        {
            InitializeComponent();
        }
    }
}
