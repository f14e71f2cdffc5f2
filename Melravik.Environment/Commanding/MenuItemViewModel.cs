namespace Melravik.Environment.Commanding {
  using System.Windows.Media;

  /// <summary>
  /// Base of the entries of an editor's menus.
  /// </summary>
  public class MenuItemViewModel : NotifierObject {

    /// <summary>
    /// Gets the menu item's image source.
    /// </summary>
    public virtual ImageSource IconSource {
      get { return null; }
    }

    /// <summary>
    /// Gets the menu item's text.
    /// </summary>
    public virtual UiString Text {
      get { return null; }
    }
  }
}
