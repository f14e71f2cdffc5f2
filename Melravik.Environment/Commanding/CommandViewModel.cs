namespace Melravik.Environment.Commanding {
  using System;
  using System.Windows.Input;
  using System.Windows.Media;

  /// <summary>
  /// A command with its text, icon and parameter, as toolbars and menus show it.
  /// </summary>
  public class CommandViewModel : NotifierObject {
    private object _argument;

    public CommandViewModel(ICommand command, UiString text, ImageSource iconSource = null) {
      if (command == null)
        throw new ArgumentNullException("command");

      Command = command;
      Text = text;
      IconSource = iconSource;
    }

    public ICommand Command { get; private set; }

    public UiString Text { get; private set; }

    public ImageSource IconSource { get; private set; }

    /// <summary>
    /// Gets or sets the parameter the command runs with.
    /// </summary>
    public object Argument {
      get { return _argument; }
      set { _argument = value; OnPropertyChanged(); }
    }
  }
}
