using System.ComponentModel;
using System.Windows;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// The dialog of a MethodParametersViewModel; it closes with success when the view model says
  /// that it should close.
  /// </summary>
  public partial class MethodParametersDialog : Window
  {
    public MethodParametersDialog()
    {
      InitializeComponent();
      DataContextChanged += (sender, e) => {
        var viewModel = e.NewValue as INotifyPropertyChanged;
        if (viewModel != null) viewModel.PropertyChanged += ViewModel_PropertyChanged;
      };
    }

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "ShouldClose" && ((DialogViewModel)sender).ShouldClose) DialogResult = true;
    }
  }
}
