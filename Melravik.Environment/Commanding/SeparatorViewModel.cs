namespace Melravik.Environment.Commanding {
  using System.Windows.Media;

  /// <summary>
  /// A view model for creating separator menu entries.
  /// </summary>
  public class SeparatorViewModel : MenuItemViewModel {

    /// <summary>
    /// Initializes a new instance of the <see cref="SeparatorViewModel"/> class.
    /// </summary>
    public SeparatorViewModel() {
    }

    /// <summary>
    /// Gets the menu item's image source.
    /// </summary>
    public override ImageSource IconSource {
      get {
        // Returns null so the separator never shows an icon, whatever the base class supplies.
        return null;
      }
    }

    /// <summary>
    /// Gets the menu item's text.
    /// </summary>
    public override UiString Text {
      get {
        // Null text leaves the entry with no label, so it reads only as a divider between command
        // groups.
        return null;
      }
    }
  }
}
