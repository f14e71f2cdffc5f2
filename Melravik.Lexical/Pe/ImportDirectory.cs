/*
 * Extends a data directory with a list of import tables, which starts empty and is filled by
 * callers, and lets that list be searched by module name.
 */
namespace Melravik.Lexical.Pe {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ImportDirectory : DataDirectory {
        public List<ImportTable> ImportTables { get; private set; }

        public ImportDirectory(IntPtr baseAddress, Int32 size)
            : base(baseAddress, size) {
            this.ImportTables = new List<ImportTable>();
        }

        /// <summary>
        /// Matches case-insensitively under the invariant culture and returns the first matching
        /// table, or null when none matches.
        /// </summary>
        public ImportTable FindImportTableByModuleName(String moduleName) {
            return this.ImportTables.Where(t => String.Equals(moduleName, t.ModuleName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        }
    }
}
