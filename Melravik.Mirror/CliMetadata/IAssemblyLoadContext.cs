using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Loads assemblies by name or file and lists those it has loaded. The assembly list, the
    /// sandbox and the XAML view load through one of these, not through the CLR directly.
    /// </summary>
    public interface IAssemblyLoadContext
    {
        /// <summary>
        /// Loads an assembly by name from the context's own search path.
        /// </summary>
        Assembly LoadAssembly(AssemblyName assemblyName);

        /// <summary>
        /// Loads an assembly that <paramref name="referencingAssembly"/> refers to.
        /// </summary>
        Assembly LoadAssembly(AssemblyName assemblyName, Assembly referencingAssembly);

        /// <summary>
        /// Loads an assembly by name, looking in <paramref name="searchDirectory"/> first.
        /// </summary>
        Assembly LoadAssembly(AssemblyName assemblyName, string searchDirectory);

        /// <summary>
        /// Loads the assembly stored in a file.
        /// </summary>
        Assembly LoadAssemblyFile(string assemblyPath);

        /// <summary>
        /// Returns the assemblies loaded so far.
        /// </summary>
        Assembly[] GetLoadedAssemblies();
    }
}
