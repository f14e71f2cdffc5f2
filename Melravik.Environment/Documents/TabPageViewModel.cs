using System.Windows.Media;

namespace Melravik.Environment.Documents
{
    /// <summary>
    /// One tab of a tabbed detail: header, icon and the content view model.
    /// </summary>
    public class TabPageViewModel : NotifierObject
    {
        public TabPageViewModel(UiString header, object content, ImageSource iconSource)
        {
            Header = header;
            Content = content;
            IconSource = iconSource;
        }

        public UiString Header { get; private set; }

        public object Content { get; private set; }

        public ImageSource IconSource { get; private set; }
    }
}
