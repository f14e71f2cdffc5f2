using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Melravik.Environment;
using Melravik.Environment.Documents;
using Melravik.Environment.Services;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A code document (C#, MSIL, XAML, a native listing): the build action writes it into a
    /// code writer when it is first shown, and again as plain text when it is saved. Clicking a
    /// reference navigates to its target.
    /// </summary>
    [ViewType(typeof(SourceDocumentView))]
    internal class SourceDocumentViewModel : NotifierObject
    {
        private readonly Action<ICodeWriter> _build;
        private readonly Lazy<IList<CodeRun>> _runs;

        /// <summary>
        /// <paramref name="name"/>, which may be null, is the file name offered when saving.
        /// </summary>
        public SourceDocumentViewModel(Action<ICodeWriter> build, NavigationContext navigationContext, FileType fileType, string name)
        {
            if (build == null)
                throw new ArgumentNullException("build");
            if (navigationContext == null)
                throw new ArgumentNullException("navigationContext");

            _build = build;
            _runs = new Lazy<IList<CodeRun>>(BuildRuns);
            NavigateToCommand = navigationContext.NavigateToCommand;
            FileType = fileType;
            Name = name;
            SaveCommand = new DelegatedCommand(Save);
        }

        public ICommand NavigateToCommand { get; private set; }

        public FileType FileType { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The document's runs, built on the first read. A build that fails ends with its
        /// message, as a comment.
        /// </summary>
        public IList<CodeRun> Runs
        {
            get { return _runs.Value; }
        }

        public ICommand SaveCommand { get; private set; }

        private IList<CodeRun> BuildRuns()
        {
            var writer = new CodeRunWriter();
            try
            {
                _build(writer);
            }
            catch (Exception ex)
            {
                writer.WriteLineBreak();
                writer.WriteText(ex.Message, CodeTextType.Comment);
            }
            return writer.Runs;
        }

        private void Save()
        {
            var fileName = EnvironmentServices.UiService.ShowSaveFileDialog(new FileDialogOptions
            {
                FileTypes = FileType == null ? null : new[] { FileType },
                SelectedFileType = FileType,
                InitialFileName = Name
            });
            if (fileName == null)
                return;

            using (var writer = new StreamWriter(fileName))
                _build(new TextCodeWriter(writer));
        }
    }
}
