using System;
using System.IO;

namespace Melravik.Environment.Hosting.Services
{
    /// <summary>
    /// A document in the recent documents list.
    /// </summary>
    public class RecentDocumentEntry
    {
        public RecentDocumentEntry(string documentPath)
        {
            if (documentPath == null)
                throw new ArgumentNullException("documentPath");

            DocumentPath = documentPath;
        }

        public string DocumentPath { get; private set; }

        /// <summary>
        /// The file name, as the Recent menu shows it.
        /// </summary>
        public string DisplayName
        {
            get { return Path.GetFileName(DocumentPath); }
        }
    }
}
