using System.Windows;
using System.Windows.Controls;
using Melravik.PeInspector.Reflection;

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

    /// <summary>
    /// TreeView.SelectedItem cannot be bound, so the selection is passed on here.
    /// </summary>
    private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        var document = DataContext as TreeDocumentViewModel;
        if (document != null)
            document.SelectedNode = e.NewValue as TreeNodeViewModel;
    }
  }
}
