/*
 * Data for the header of a detail: a fixed heading, an icon chosen by key and an image provider,
 * and observable lists of detail rows and commands. The lists are created once in the constructor,
 * so bindings to them stay valid while items are added or removed.
 */
using System.Collections.ObjectModel;
using Melravik.Environment.Commanding;
using Melravik.Environment.Services;

namespace Melravik.Environment.Documents
{
    /// <summary>
    /// The head of a detail: heading, icon, detail rows and commands.
    /// </summary>
    public class SummaryViewModel : NotifierObject
    {
        /// <summary>
        /// IconKey and IconProvider raise change notifications, so the icon can be set or replaced
        /// after construction.
        /// </summary>
        private string _iconKey;
        private IImageProvider _iconProvider;

        public SummaryViewModel(UiString heading)
        {
            Heading = heading;
            // The setters are private, so these instances are never replaced.
            Details = new ObservableCollection<SummaryDetailItem>();
            Commands = new ObservableCollection<CommandViewModel>();
        }

        public UiString Heading { get; private set; }

        public string IconKey
        {
            get { return _iconKey; }
            set { _iconKey = value; OnPropertyChanged(); }
        }

        public IImageProvider IconProvider
        {
            get { return _iconProvider; }
            set { _iconProvider = value; OnPropertyChanged(); }
        }

        public ObservableCollection<SummaryDetailItem> Details { get; private set; }

        public ObservableCollection<CommandViewModel> Commands { get; private set; }
    }
}
