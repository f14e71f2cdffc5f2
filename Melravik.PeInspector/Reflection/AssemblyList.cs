using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The assemblies of an assembly list document and its favorites. The list is saved as XML
    /// (the file paths of its assemblies and the favorites) and, once read back, attached to a
    /// load context, which loads the saved files. Callers that change <see cref="Assemblies"/>
    /// lock the list object, as <see cref="AddAssembly"/> does.
    /// </summary>
    public class AssemblyList
    {
        private readonly ObservableCollection<Assembly> _assemblies = new ObservableCollection<Assembly>();
        private string[] _assemblyFiles = new string[0];

        [XmlIgnore]
        public bool IsAttached { get; private set; }

        [XmlIgnore]
        public IAssemblyLoadContext LoadContext { get; private set; }

        [XmlIgnore]
        public IList<Assembly> Assemblies
        {
            get { return _assemblies; }
        }

        /// <summary>
        /// The files of the assemblies, in list order: read from <see cref="Assemblies"/> once the
        /// list is attached, the saved paths before.
        /// </summary>
        [XmlArrayItem("File")]
        public string[] AssemblyFiles
        {
            get
            {
                if (!IsAttached)
                    return _assemblyFiles;
                lock (this)
                    return _assemblies.Select(assembly => assembly.Location).ToArray();
            }
            set { _assemblyFiles = value ?? new string[0]; }
        }

        public AssemblyMemberRef[] Favorites { get; set; }

        public event EventHandler<AssemblyEventArgs> AssemblyAdded;

        /// <summary>
        /// Loads the saved files through <paramref name="loadContext"/> and keeps the context for
        /// the assemblies added later.
        /// </summary>
        public void Attach(IAssemblyLoadContext loadContext)
        {
            if (loadContext == null)
                throw new ArgumentNullException("loadContext");

            LoadContext = loadContext;
            foreach (var fileName in _assemblyFiles)
                AddAssembly(loadContext.LoadAssemblyFile(fileName));
            IsAttached = true;
        }

        /// <summary>
        /// Adds the assembly and raises <see cref="AssemblyAdded"/>; an assembly already in the
        /// list is ignored.
        /// </summary>
        public void AddAssembly(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            lock (this)
            {
                if (_assemblies.Contains(assembly))
                    return;
                _assemblies.Add(assembly);
            }
            var handler = AssemblyAdded;
            if (handler != null)
                handler(this, new AssemblyEventArgs(assembly));
        }
    }
}
