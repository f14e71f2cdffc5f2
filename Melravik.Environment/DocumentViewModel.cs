using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Melravik.Environment.Commanding;

namespace Melravik.Environment
{
    /// <summary>
    /// Base of every open document. The shell shows it in a tab, saves it and closes it.
    /// </summary>
    public class DocumentViewModel : NotifierObject
    {
        private UiString _title = UntitledDocumentTitle;
        private ImageSource _iconSource;
        private bool _isFloating;
        private bool _isDirty;
        private bool _canSave;
        private string _fileName;
        private FileType[] _possibleFileTypes;
        private IEnumerable<MenuItemViewModel> _editorMenuItemViewModels;

        public DocumentViewModel()
        {
            Commands = new ObservableCollection<CommandViewModel>();
        }

        public static UiString UntitledDocumentTitle
        {
            get { return UiString.FromString(Messages.UntitledDocumentTitle); }
        }

        public UiString Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(); }
        }

        public ImageSource IconSource
        {
            get { return _iconSource; }
            set { _iconSource = value; OnPropertyChanged(); }
        }

        public bool IsFloating
        {
            get { return _isFloating; }
            set { _isFloating = value; OnPropertyChanged(); }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; OnPropertyChanged(); }
        }

        public bool CanSave
        {
            get { return _canSave; }
            set { _canSave = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The file the document was opened from or saved to; set by the shell.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            internal set { _fileName = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The types offered by the Save As dialog.
        /// </summary>
        public FileType[] PossibleFileTypes
        {
            get { return _possibleFileTypes; }
            set { _possibleFileTypes = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Commands shown in the toolbar while the document is active.
        /// </summary>
        public IList<CommandViewModel> Commands { get; private set; }

        /// <summary>
        /// Menus added to the main menu while the document is active.
        /// </summary>
        public IEnumerable<MenuItemViewModel> EditorMenuItemViewModels
        {
            get { return _editorMenuItemViewModels; }
            set { _editorMenuItemViewModels = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Called before the document is saved to the file; overrides write it.
        /// </summary>
        protected virtual void OnSaving(string fileName)
        {
        }

        /// <summary>
        /// Called after the document has been closed.
        /// </summary>
        protected virtual void OnClosed()
        {
        }

        internal void Save(string fileName)
        {
            OnSaving(fileName);
            FileName = fileName;
            IsDirty = false;
        }

        internal void Close()
        {
            OnClosed();
        }
    }
}
