using System.Collections.Generic;
using System.Linq;
using Melravik.Environment.Services;

namespace Melravik.Environment
{
    /// <summary>
    /// An editor registered with the EditorApplication: it creates new documents and opens files
    /// of its types.
    /// </summary>
    public abstract class DocumentEditor
    {
        public abstract DocumentViewModel CreateNew();

        /// <summary>
        /// The types of file the editor opens.
        /// </summary>
        public abstract IEnumerable<FileType> FileTypes { get; }

        /// <summary>
        /// Filters that recognize the editor's files by their content; none by default.
        /// </summary>
        public virtual IEnumerable<FileTypeFilter> FileTypeFilters
        {
            get { return Enumerable.Empty<FileTypeFilter>(); }
        }

        public abstract DocumentViewModel OpenDocument(string fileName, FileType fileType);

        public IDocumentManager DocumentManager { get { return EnvironmentServices.DocumentManager; } }

        public ISettingsManager SettingsManager { get { return EnvironmentServices.SettingsManager; } }

        public IUiService UiService { get { return EnvironmentServices.UiService; } }
    }
}
