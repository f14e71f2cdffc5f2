namespace Melravik.Environment.Commanding {
  using System;
  using System.Windows.Media;

  /// <summary>
  /// A menu entry that runs a command; text and icon come from the command.
  /// </summary>
  public class MenuCommandItemViewModel : MenuItemViewModel {

    public MenuCommandItemViewModel(CommandViewModel command) {
      if (command == null)
        throw new ArgumentNullException("command");

      Command = command;
    }

    public CommandViewModel Command { get; private set; }

    public override ImageSource IconSource {
      get { return Command.IconSource; }
    }

    public override UiString Text {
      get { return Command.Text; }
    }
  }
}
