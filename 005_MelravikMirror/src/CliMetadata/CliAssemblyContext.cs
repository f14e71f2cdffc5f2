using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Resolves referenced assemblies from one folder and keeps one CliAssembly per cached name.
    /// </summary>
    public class CliAssemblyContext
    {
        List<CliAssembly> _loadedAssemblies;
        Dictionary<AssemblyName, CliAssembly> _assemblyTable;
        public IEnumerable<CliAssembly> LoadedAssemblies { get { return _loadedAssemblies; } }
        string _primarySearchPath;
        /// <summary>
        /// Gets the primary search path for resolving assemblies. This property cannot be <see langword="null"/>.
        /// </summary>
        public string PrimarySearchPath
        {
            get { return _primarySearchPath; }
            private set { _primarySearchPath = value; }
        }
        public CliAssemblyContext(string primarySearchPath)
        {
            if (primarySearchPath == null) throw new ArgumentNullException("primarySearchPath");
            this.PrimarySearchPath = primarySearchPath;
            _loadedAssemblies = new List<CliAssembly>();
            _assemblyTable = new Dictionary<AssemblyName, CliAssembly>();
        }
        /// <summary>
        /// Returns null when the file is absent; that miss is not cached, so a later call checks
        /// the disk again.
        /// </summary>
        public CliAssembly LoadAssembly(AssemblyName assemblyName)
        {
            CliAssembly res;
            if (_assemblyTable.TryGetValue(assemblyName, out res)) return res;
            // Only the simple name picks the file; version, culture and key play no part in the
            // path.
            var fileName = assemblyName.Name + ".dll";
            var fullFileName = Path.Combine(this.PrimarySearchPath, fileName);
            if (!File.Exists(fullFileName)) return null;
            var module = PeModule.Open(fullFileName);
            res = new CliAssembly(this, module, fullFileName);
            // Table and list are filled together, so LoadedAssemblies keeps load order.
            _assemblyTable[assemblyName] = res;
            _loadedAssemblies.Add(res);
            return res;
        }
    }
}
