/*
 * A submenu whose text and entries are fixed when it is built; its Text overrides the base's,
 * which returns null.
 */
namespace Melravik.Environment.Commanding {
  using System.Collections.Generic;

  /// <summary>
  /// A submenu: a text and its entries.
  /// </summary>
  public class MenuViewModel : MenuItemViewModel {
    private readonly UiString _text;

    public MenuViewModel(UiString text, MenuItemViewModel[] items) {
      _text = text;
      // Items holds the given array itself, so a null array leaves Items null.
      Items = items;
    }

    public override UiString Text {
      get { return _text; }
    }

    public IEnumerable<MenuItemViewModel> Items { get; private set; }
  }
}
