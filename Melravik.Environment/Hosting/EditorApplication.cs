/*
 * The application that hosts the editor shell. OnStartup runs in a fixed order: merge the shared
 * resources, register services and themes, create the composition container, call the
 * RegisterEditors and RegisterDocumentTemplates hooks, show the main window with this object as
 * its DataContext, then open the command-line files or a default new document. As IDocumentManager
 * it keeps Documents and ActiveDocument. Most document commands take an optional document and fall
 * back to ActiveDocument. Opening a file probes the registered editors in order, first by content
 * filters and then by name patterns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Melravik.Environment.Documents;
using Melravik.Environment.Hosting.Services;
using Melravik.Environment.Services;

namespace Melravik.Environment.Hosting
{
    /// <summary>
    /// The application of an editor environment. At startup it registers the services, creates the
    /// composition container, lets the derived application register its editors and document
    /// templates, shows the main window and opens the files named on the command line, or a new
    /// document when there are none.
    /// </summary>
    public class EditorApplication : Application, IEditorApplication, IDocumentManager, INotifyPropertyChanged
    {
        /// <summary>
        /// Registration order matters: OpenDocumentFromFile uses the first editor that recognizes a
        /// file.
        /// </summary>
        private readonly List<DocumentEditor> _editors = new List<DocumentEditor>();
        /// <summary>
        /// The first template is the default for CreateNewDocument and for startup without files.
        /// </summary>
        private readonly List<DocumentTemplate> _documentTemplates = new List<DocumentTemplate>();
        private DocumentViewModel _activeDocument;
        private ViewTemplateManager _viewTemplateManager;
        private RecentDocumentService _recentDocumentService;
        /// <summary>
        /// The merged dictionary of the current theme, kept so it can be removed when the theme
        /// changes.
        /// </summary>
        private ResourceDictionary _themeResources;

        public EditorApplication()
        {
            Documents = new ObservableCollection<DocumentViewModel>();
            NewDocumentCommand = new ParameterizedCommand(NewDocument);
            OpenDocumentCommand = new DelegatedCommand(OpenDocument);
            // Save and Save As target the parameter if it is a document, otherwise the active
            // document, and are enabled only if that document can be saved.
            SaveDocumentCommand = new ParameterizedCommand(p => SaveDocument(DocumentOf(p), false), CanSaveDocument);
            SaveDocumentAsCommand = new ParameterizedCommand(p => SaveDocument(DocumentOf(p), true), CanSaveDocument);
            // Enabled when any open document can be saved, even if none is dirty.
            SaveAllDocumentsCommand = new DelegatedCommand(SaveAllDocuments, () => Documents.Any(d => d.CanSave));
            CloseDocumentCommand = new ParameterizedCommand(p => CloseDocument(DocumentOf(p)), p => DocumentOf(p) != null);
            // The parameter must be a recent-document entry; its path goes through the normal open
            // path, so an already open file is only activated.
            OpenRecentDocumentCommand = new ParameterizedCommand(p => OpenDocumentFromFile(((RecentDocumentEntry)p).DocumentPath), p => p is RecentDocumentEntry);
            // These forward to the active document's own navigation commands and are disabled when
            // that document does not navigate.
            GoBackCommand = new DelegatedCommand(() => ActiveNavigation.GoBackCommand.Execute(null),
                () => ActiveNavigation != null && ActiveNavigation.GoBackCommand.CanExecute(null));
            GoForwardCommand = new DelegatedCommand(() => ActiveNavigation.GoForwardCommand.Execute(null),
                () => ActiveNavigation != null && ActiveNavigation.GoForwardCommand.CanExecute(null));
            // Opens the active document's current detail in a new view.
            OpenNewViewCommand = new DelegatedCommand(() => ActiveNavigation.OpenNewViewCommand.Execute(ActiveNavigation.CurrentDetailViewModel),
                () => ActiveNavigation != null && ActiveNavigation.CurrentDetailViewModel != null);
            OptionsCommand = new DelegatedCommand(() => ShowDocument(new OptionsViewModel()));
            ExitCommand = new DelegatedCommand(Shutdown);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CompositionContainer Container { get; private set; }

        public ObservableCollection<DocumentViewModel> Documents { get; private set; }

        public DocumentViewModel ActiveDocument
        {
            get { return _activeDocument; }
            // Every assignment raises PropertyChanged and makes WPF re-query all commands, because
            // most of their CanExecute checks depend on the active document.
            set
            {
                _activeDocument = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ActiveDocument"));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public IEnumerable<DocumentTemplate> DocumentTemplates
        {
            get { return _documentTemplates; }
        }

        public IEnumerable<RecentDocumentEntry> RecentDocuments
        {
            // Null until RegisterServices has created the recent-document service.
            get { return _recentDocumentService == null ? null : _recentDocumentService.RecentDocuments; }
        }

        public IViewTemplateManager ViewTemplateManager
        {
            get { return _viewTemplateManager; }
        }

        public ICommand NewDocumentCommand { get; private set; }
        public ICommand OpenDocumentCommand { get; private set; }
        public ICommand SaveDocumentCommand { get; private set; }
        public ICommand SaveDocumentAsCommand { get; private set; }
        public ICommand SaveAllDocumentsCommand { get; private set; }
        public ICommand CloseDocumentCommand { get; private set; }
        public ICommand OpenRecentDocumentCommand { get; private set; }
        public ICommand GoBackCommand { get; private set; }
        public ICommand GoForwardCommand { get; private set; }
        public ICommand OpenNewViewCommand { get; private set; }
        public ICommand OptionsCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }

        private NavigationDocumentViewModel ActiveNavigation
        {
            get { return ActiveDocument as NavigationDocumentViewModel; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The shared editor resources (EditorStyleKeys); a theme merged later overrides them.
            Resources.MergedDictionaries.Insert(0, new ResourceDictionary { Source = new Uri("/Melravik.Environment;component/Themes/Generic.xaml", UriKind.Relative) });
            // Services must come before the hooks, because RegisterEditor uses the view template
            // manager created here.
            RegisterServices();

            Container = new CompositionContainer();
            RegisterEditors();
            RegisterDocumentTemplates();

            MainWindow = CreateMainWindow();
            // The main window binds to this object, so its menus and toolbars reach the commands
            // and the Documents collection.
            MainWindow.DataContext = this;
            MainWindow.Show();

            if (e.Args.Length > 0)
            {
                // Each argument opens on its own; a file that fails is reported and the rest still
                // open.
                foreach (var fileName in e.Args)
                    OpenDocumentFromFile(fileName);
            }
            else
            {
                // With no templates registered, no document is shown.
                var document = CreateNewDocument();
                if (document != null)
                    ShowDocument(document);
            }
        }

        private void RegisterServices()
        {
            Embedded.RegisterEmbedded();
            var services = EnvironmentServices.Services;
            _viewTemplateManager = new ViewTemplateManager(this);
            services.AddService(typeof(IDocumentManager), this);
            services.AddService(typeof(IViewTemplateManager), _viewTemplateManager);
            // The environment's own views are registered first; each editor's assembly is added in
            // RegisterEditor.
            _viewTemplateManager.RegisterViewTypes(typeof(EditorApplication).Assembly);

            _recentDocumentService = new RecentDocumentService();
            EnvironmentServices.GetService<IOptionsService>().OptionsProviders.Add(new ThemeOptionsProvider());

            var themeService = EnvironmentServices.GetService<IThemeService>();
            var lightTheme = new Theme(UiString.FromString(Messages.LightThemeName), null);
            themeService.Themes.Add(lightTheme);
            themeService.Themes.Add(new Theme(UiString.FromString(Messages.DarkThemeName),
                new Uri("/Melravik.Environment;component/Themes/Dark.xaml", UriKind.Relative), () => new DarkThemeOptions()));
            // The light theme has no resource source, so it uses only the shared resources. The
            // handler is attached after this assignment, so it only sees later theme changes.
            themeService.CurrentTheme = lightTheme;
            themeService.ThemeChanged += ThemeService_ThemeChanged;
        }

        /// <summary>
        /// Swaps the previous theme's resources for those of the new theme.
        /// </summary>
        private void ThemeService_ThemeChanged(object sender, EventArgs e)
        {
            // Only one theme dictionary is merged at a time. A theme without a source, such as the
            // light theme, leaves only the shared resources.
            if (_themeResources != null)
                Resources.MergedDictionaries.Remove(_themeResources);
            _themeResources = null;

            var theme = ((IThemeService)sender).CurrentTheme;
            if (theme != null && theme.Source != null)
            {
                _themeResources = new ResourceDictionary { Source = theme.Source };
                // Added last among the merged dictionaries, so its keys take precedence over the
                // shared resources inserted at index 0.
                Resources.MergedDictionaries.Add(_themeResources);
            }
        }

        /// <summary>
        /// Derived applications may supply their own shell window.
        /// </summary>
        protected virtual EditorHostWindow CreateMainWindow()
        {
            return new EditorHostWindow();
        }

        /// <summary>
        /// Called once during startup, after services and the container exist; override to call
        /// RegisterEditor.
        /// </summary>
        protected virtual void RegisterEditors()
        {
        }

        /// <summary>
        /// Called right after RegisterEditors; override to call RegisterDocumentTemplate.
        /// </summary>
        protected virtual void RegisterDocumentTemplates()
        {
        }

        /// <summary>
        /// Registers an editor and the views of its assembly.
        /// </summary>
        protected void RegisterEditor(DocumentEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");

            _editors.Add(editor);
            // The editor's assembly is scanned for views, so its documents can be displayed.
            _viewTemplateManager.RegisterViewTypes(editor.GetType().Assembly);
        }

        protected void RegisterDocumentTemplate(DocumentTemplate template)
        {
            if (template == null)
                throw new ArgumentNullException("template");

            _documentTemplates.Add(template);
        }

        /// <summary>
        /// Returns a new document of the first template, or null when there is none.
        /// </summary>
        public virtual DocumentViewModel CreateNewDocument()
        {
            var template = _documentTemplates.FirstOrDefault();
            return template == null ? null : template.Instantiate();
        }

        public void ShowDocument(DocumentViewModel document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            // A document already in the collection is not added twice; in either case it becomes
            // active.
            if (!Documents.Contains(document))
                Documents.Add(document);
            ActiveDocument = document;
        }

        /// <summary>
        /// Activates the document already open from the file, or opens it with the editor whose
        /// filters recognize its content or, failing that, whose patterns match its name.
        /// </summary>
        public DocumentViewModel OpenDocumentFromFile(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            // The full path matches documents recorded through different relative forms. The
            // comparison ignores case, so an already open file is activated, not opened again.
            var path = Path.GetFullPath(fileName);
            var openDocument = Documents.FirstOrDefault(d => string.Equals(d.FileName, path, StringComparison.OrdinalIgnoreCase));
            if (openDocument != null)
            {
                ShowDocument(openDocument);
                return openDocument;
            }

            DocumentViewModel document;
            // A file that is missing or that its reader cannot read is reported, and nothing opens.
            try
            {
                DocumentEditor editor = null;
                FileType fileType = null;
                // First pass: every editor's content filters are tried before any name matching,
                // so content recognition wins over an extension match from an earlier editor.
                foreach (var candidate in _editors)
                {
                    fileType = FileTypeFilter.DetermineFileType(path, candidate.FileTypeFilters);
                    if (fileType != null)
                    {
                        editor = candidate;
                        break;
                    }
                }
                if (editor == null)
                {
                    var name = Path.GetFileName(path);
                    foreach (var candidate in _editors)
                    {
                        // Second pass: within an editor, the first file type with any matching
                        // pattern is chosen.
                        fileType = candidate.FileTypes.FirstOrDefault(t => t.Patterns.Any(pattern => MatchesPattern(name, pattern)));
                        if (fileType != null)
                        {
                            editor = candidate;
                            break;
                        }
                    }
                }
                if (editor == null)
                {
                    // No editor recognized the file, so the user is told and null is returned.
                    MessageBox.Show(string.Format(Messages.UnknownFileTypeMessage, path), (string)DocumentViewModel.UntitledDocumentTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }

                // The matched file type goes to the editor, so it knows which format to read.
                document = editor.OpenDocument(path, fileType);
            }
            catch (Exception ex) when (ex is BadImageFormatException || ex is IOException)
            {
                MessageBox.Show(string.Format(Messages.OpenFileFailedMessage, path, ex.Message), (string)DocumentViewModel.UntitledDocumentTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            // An editor may decline by returning null; then nothing is shown and the recent list
            // is unchanged.
            if (document == null)
                return null;

            // The full path is set after the editor returns, so later saves and duplicate checks
            // use the same path.
            document.FileName = path;
            ShowDocument(document);
            // Only files that actually opened are recorded as recent.
            _recentDocumentService.OnOpenDocument(path);
            return document;
        }

        private static bool MatchesPattern(string name, string pattern)
        {
            // Turns a wildcard pattern into an anchored regex: Regex.Escape escapes every
            // metacharacter, then the escaped * and ? become .* and a single dot. Example: "*.txt"
            // becomes "^.*\.txt$", which matches "Notes.TXT" because case is ignored.
            var expression = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(name, expression, RegexOptions.IgnoreCase);
        }

        private DocumentViewModel DocumentOf(object parameter)
        {
            // Any parameter that is not a document, including null, means the active document.
            return parameter as DocumentViewModel ?? ActiveDocument;
        }

        private bool CanSaveDocument(object parameter)
        {
            var document = DocumentOf(parameter);
            return document != null && document.CanSave;
        }

        private void NewDocument(object parameter)
        {
            var template = parameter as DocumentTemplate;
            // A template parameter creates a document of that template; anything else uses the
            // default.
            var document = template != null ? template.Instantiate() : CreateNewDocument();
            if (document != null)
                ShowDocument(document);
        }

        private void OpenDocument()
        {
            // The dialog lists the file types of all editors in registration order and allows
            // several files.
            var options = EnvironmentServices.UiService.ShowOpenFileDialog(new FileDialogOptions
            {
                FileTypes = _editors.SelectMany(editor => editor.FileTypes).ToArray(),
                AllowMultiple = true
            });
            // When FileNames is null, nothing is opened.
            if (options.FileNames != null)
            {
                foreach (var fileName in options.FileNames)
                    OpenDocumentFromFile(fileName);
            }
        }

        /// <summary>
        /// Saves to the document's file, or asks for one when it has none or saveAs is set. Returns
        /// false when the dialog is cancelled.
        /// </summary>
        private bool SaveDocument(DocumentViewModel document, bool saveAs)
        {
            var fileName = document.FileName;
            // The dialog appears for Save As and for a document that has no file yet.
            if (saveAs || fileName == null)
            {
                var fileTypes = document.PossibleFileTypes;
                fileName = EnvironmentServices.UiService.ShowSaveFileDialog(new FileDialogOptions
                {
                    FileTypes = fileTypes,
                    SelectedFileType = fileTypes != null ? fileTypes.FirstOrDefault() : null,
                    InitialFileName = fileName != null ? Path.GetFileName(fileName) : (string)document.Title
                });
                if (fileName == null)
                    return false;
            }
            // Save calls the document's OnSaving, then records the file name and clears IsDirty.
            document.Save(fileName);
            return true;
        }

        private void SaveAllDocuments()
        {
            // The list is copied first, because saving changes IsDirty. A cancelled dialog stops
            // the loop, and the remaining documents stay unsaved.
            foreach (var document in Documents.Where(d => d.CanSave && d.IsDirty).ToArray())
            {
                if (!SaveDocument(document, false))
                    return;
            }
        }

        /// <summary>
        /// Asks whether to save a dirty document, then removes it and tells it that it is closed.
        /// </summary>
        private void CloseDocument(DocumentViewModel document)
        {
            // Cancel keeps the document open. Yes with a cancelled save dialog also keeps it. Yes
            // on a document that cannot save, or No, closes it without saving.
            if (document.IsDirty)
            {
                var answer = MessageBox.Show(string.Format(Messages.SaveChangesPrompt, document.Title), (string)document.Title,
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Cancel)
                    return;
                if (answer == MessageBoxResult.Yes && document.CanSave && !SaveDocument(document, false))
                    return;
            }

            // Noted before the removal, during which the tab view's binding may clear ActiveDocument.
            var wasActive = ActiveDocument == document;
            Documents.Remove(document);
            // The last remaining document becomes active, or null when none are left.
            if (wasActive)
                ActiveDocument = Documents.LastOrDefault();
            // OnClosed runs only after the document has left the collection and lost activation.
            document.Close();
        }
    }
}
