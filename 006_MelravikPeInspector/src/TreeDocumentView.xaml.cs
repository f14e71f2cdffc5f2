using System.Windows;
using System.Windows.Controls;

namespace Melravik.PeInspector
{
  /// <summary>
  /// Interaction logic for TreeDocumentView.xaml
  /// </summary>
  public partial class TreeDocumentView : UserControl
  {
    public TreeDocumentView()
    {
        // InitializeComponent loads the XAML markup, so it must run before the control is used.
        InitializeComponent();
    }
  }
}
