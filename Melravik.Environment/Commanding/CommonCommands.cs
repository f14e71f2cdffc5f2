namespace Melravik.Environment.Commanding {
  using System.Diagnostics;
  using System.IO;
  using System.Windows.Input;

  /// <summary>
  /// Commands that any document can offer.
  /// </summary>
  public static class CommonCommands {
    private static readonly ICommand _browseToFileCommand = new ParameterizedCommand(BrowseToFile, CanBrowseToFile);

    /// <summary>
    /// Shows the file named by the parameter in Explorer.
    /// </summary>
    public static ICommand BrowseToFileCommand {
      get { return _browseToFileCommand; }
    }

    private static bool CanBrowseToFile(object parameter) {
      var path = parameter as string;
      return path != null && File.Exists(path);
    }

    private static void BrowseToFile(object parameter) {
      Process.Start("explorer.exe", string.Format("/select,\"{0}\"", parameter));
    }
  }
}
