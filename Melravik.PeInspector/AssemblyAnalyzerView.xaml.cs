using System.Windows.Controls;

namespace Melravik.PeInspector
{
    /// <summary>
    /// The view of a DisassemblyHostViewModel, such as a member's own document.
    /// </summary>
    public partial class AssemblyAnalyzerView : UserControl
    {
        public AssemblyAnalyzerView()
        {
            InitializeComponent();
        }
    }
}
