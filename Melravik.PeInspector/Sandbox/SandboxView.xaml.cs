using System.Windows.Controls;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// The view of a SandboxViewModel.
  /// </summary>
  public partial class SandboxView : UserControl
  {
    public SandboxView()
    {
      InitializeComponent();
    }
  }
}
