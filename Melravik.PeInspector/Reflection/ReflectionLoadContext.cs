/*
 * Satisfies IAssemblyLoadContext by handing every load to the runtime's own loader: named loads
 * use Assembly.Load and path loads use Assembly.LoadFrom. Neither the referencing assembly nor the
 * search directory changes which assembly is found.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
    class ReflectionLoadContext : IAssemblyLoadContext
    {
        private List<string> _searchPaths;

        public ReflectionLoadContext()
        {
            _searchPaths = new List<string>();
        }

        public Assembly LoadAssembly(AssemblyName assemblyName)
        {
            return Assembly.Load(assemblyName);
        }

        public Assembly LoadAssembly(AssemblyName assemblyName, Assembly referencingAssembly)
        {
            return Assembly.Load(assemblyName);

            // We're not going to emulate the various searching rules here.
            // https://docs.microsoft.com/en-us/dotnet/framework/deployment/how-the-runtime-locates-assemblies
        }

        /// <summary>
        /// LoadFrom loads by file path, so an assembly outside the application's probing folders
        /// can still be loaded.
        /// </summary>
        public Assembly LoadAssemblyFile(string assemblyPath)
        {
            return Assembly.LoadFrom(assemblyPath);
        }

        public Assembly LoadAssembly(AssemblyName assemblyName, string searchDirectory)
        {
            return Assembly.Load(assemblyName);

            // We're not going to dynamically manage our search path, we already have
            // an AppDomain.
        }

        /// <summary>
        /// Returns every assembly in the current AppDomain, including ones loaded elsewhere rather
        /// than only through this context.
        /// </summary>
        public Assembly[] GetLoadedAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }
    }
}
