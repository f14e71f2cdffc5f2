namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// Base of the view models behind modal dialogs: the dialog shows <see cref="DialogTitle"/> and
  /// closes itself when <see cref="ShouldClose"/> turns true.
  /// </summary>
  internal abstract class DialogViewModel : NotifierObject
  {
    private bool _shouldClose;

    /// <summary>
    /// Gets or sets the title of the dialog window.
    /// </summary>
    public UiString DialogTitle { get; set; }

    /// <summary>
    /// Gets or sets whether the dialog has finished and should close.
    /// </summary>
    public bool ShouldClose
    {
      get { return _shouldClose; }
      set
      {
        if (_shouldClose != value)
        {
          _shouldClose = value;
          OnPropertyChanged("ShouldClose");
        }
      }
    }
  }
}
