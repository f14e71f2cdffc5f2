using System.Collections.Generic;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// One import descriptor (IMAGE_IMPORT_DESCRIPTOR) with the module it names and the functions
    /// imported from it.
    /// </summary>
    public class ImportedModule
    {
        internal string moduleName;
        internal IList<ImportedFunction> functions;

        /// <summary>
        /// RVA of the import lookup table.
        /// </summary>
        public uint OriginalFirstThunk { get; private set; }

        public uint TimeDateStamp { get; private set; }

        public uint ForwarderChain { get; private set; }

        /// <summary>
        /// RVA of the module name.
        /// </summary>
        public uint Name { get; private set; }

        /// <summary>
        /// RVA of the import address table, whose slots the loader fills with the functions'
        /// addresses.
        /// </summary>
        public uint FirstThunk { get; private set; }

        public string ModuleName
        {
            get { return moduleName; }
        }

        public IList<ImportedFunction> Functions
        {
            get { return functions; }
        }
    }
}
