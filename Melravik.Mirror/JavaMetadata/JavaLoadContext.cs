/*
 * Maps folders of Java class files to loose assemblies and resolves slash-separated type paths
 * against a fixed list of search folders. LoadAssemblyFile normalizes a folder path and, under a
 * lock on the name table, returns the cached assembly or builds and records a new one. ResolveType
 * finds the first search folder that holds the matching .class file, loads that folder through
 * LoadAssemblyFile, and asks it for the dotted type name. Every load overload that takes an
 * AssemblyName throws NotSupportedException.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using Melravik.Mirror.CliMetadata;

namespace Melravik.Mirror.JavaMetadata
{
    public class JavaLoadContext : IAssemblyLoadContext
    {
        IList<string> _searchPaths;
        IList<Assembly> _loadedAssemblies;
        /// <summary>
        /// Keyed by full folder path; it also serves as the lock object for loading.
        /// </summary>
        Dictionary<string, JavaLooseAssembly> _assemblyNameTable;

        public JavaLoadContext(string[] searchPaths)
        {
            _searchPaths = new List<string>(searchPaths);
            _loadedAssemblies = new List<Assembly>();
            _assemblyNameTable = new Dictionary<string, JavaLooseAssembly>();
        }

        public Assembly[] GetLoadedAssemblies()
        {
            return _loadedAssemblies.ToArray();
        }

        public Assembly LoadAssembly(AssemblyName assemblyName)
        {
            throw new System.NotSupportedException();
        }

        public Assembly LoadAssembly(AssemblyName assemblyName, Assembly referencingAssembly)
        {
            throw new System.NotSupportedException();
        }

        public Assembly LoadAssemblyFile(string assemblyPath)
        {
            // Using the full path lets relative and absolute spellings of a folder share one
            // entry.
            assemblyPath = Path.GetFullPath(assemblyPath);

            JavaLooseAssembly assembly;
            lock (_assemblyNameTable)
            {
                // Looked up under the lock so that two threads can't both create and add the
                // same folder.
                if (_assemblyNameTable.TryGetValue(assemblyPath, out assembly))
                    return assembly;

                // One loose assembly is built per folder, from the folder path itself.
                assembly = new JavaLooseAssembly(assemblyPath, this);
                _assemblyNameTable.Add(assemblyPath, assembly);
                _loadedAssemblies.Add(assembly);

                return assembly;
            }
        }

        public Assembly LoadAssembly(AssemblyName assemblyName, string searchDirectory)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// For "java/lang/String", looks for java/lang/String.class under each search folder and
        /// asks for java.lang.String; returns null if no folder has the file.
        /// </summary>
        internal System.Type ResolveType(string typePath)
        {
            var className = typePath + ".class";
            var jvmTypeName = typePath.Replace('/', '.');

            foreach (var searchPath in _searchPaths)
            {
                var classPath = Path.Combine(searchPath, className);
                if (File.Exists(classPath))
                {
                    var assembly = LoadAssemblyFile(searchPath);
                    var type = assembly.GetType(jvmTypeName);
                    // The first folder with the file wins, even if GetType returns null there.
                    return type;
                }
            }

            return null;
        }
    }
}
