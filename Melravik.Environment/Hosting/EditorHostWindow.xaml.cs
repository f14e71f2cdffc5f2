using System.Windows;
using System.Windows.Input;
using Melravik.Controls;
using Melravik.Environment.Services;

namespace Melravik.Environment.Hosting
{
    /// <summary>
    /// The main window: menus, toolbar and the tabbed documents of the EditorApplication, which is
    /// its DataContext. Files dropped on it are opened.
    /// </summary>
    public partial class EditorHostWindow : Window
    {
        private static readonly string[] StandardImages =
        {
            StandardImageKeys.NewDocument, StandardImageKeys.OpenDocument, StandardImageKeys.SaveDocument,
            StandardImageKeys.SaveAllDocuments, StandardImageKeys.Cut, StandardImageKeys.Copy, StandardImageKeys.Paste,
            StandardImageKeys.Back, StandardImageKeys.Forward, StandardImageKeys.NewWindow
        };

        public EditorHostWindow()
        {
            InitializeComponent();

            var images = EnvironmentServices.GetService<IImageProvider>();
            foreach (var key in StandardImages)
                Resources[key] = images.GetImage(key);

            // Set before any document arrives: tab groups copy the selector when they are created.
            var viewTemplates = EnvironmentServices.GetService<IViewTemplateManager>();
            DocumentHost.ContentTemplateSelector = new DelegatedTemplateSelector(viewTemplates.GetTemplate);

            DropBehavior.SetBehavior(this, new FileDropBehavior((IEditorApplication)Application.Current));
        }

        /// <summary>
        /// The close button of a document tab sends ApplicationCommands.Close with its document.
        /// </summary>
        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var command = ((EditorApplication)Application.Current).CloseDocumentCommand;
            if (command.CanExecute(e.Parameter))
                command.Execute(e.Parameter);
        }
    }
}
