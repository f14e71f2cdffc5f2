using System;
using System.IO;

namespace Melravik.Environment
{
    /// <summary>
    /// A kind of file: its display name, its file-name patterns and its default extension.
    /// Compared by reference.
    /// </summary>
    public class FileType
    {
        /// <summary>
        /// A null default extension means the extension of the first pattern.
        /// </summary>
        public FileType(UiString name, string[] patterns, string defaultExtension = null)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (patterns == null || patterns.Length == 0)
                throw new ArgumentNullException("patterns");

            Name = name;
            Patterns = patterns;
            DefaultExtension = defaultExtension ?? Path.GetExtension(patterns[0]);
        }

        public UiString Name { get; private set; }
        public string[] Patterns { get; private set; }
        public string DefaultExtension { get; private set; }
    }
}
