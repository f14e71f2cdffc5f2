using System;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Sandbox
{
    /// <summary>
    /// This type defines a serializable reference to an assembly that can be passed
    /// across application domain boundaries and resolved again in an assembly load context.
    /// </summary>
    [Serializable]
    internal abstract class AssemblyRef
    {
        /// <summary>
        /// Resolves the referenced assembly in the given load context.
        /// </summary>
        internal abstract System.Reflection.Assembly Resolve(IAssemblyLoadContext loadContext);

        /// <summary>
        /// Captures enough about a loaded assembly to load it again in another domain.
        /// </summary>
        internal static AssemblyRef FromAssembly(System.Reflection.Assembly assembly)
        {
            // Globally shared assemblies are referred to by identity, because their location
            // belongs to the shared cache rather than to a file the user picked.
            if (assembly.GlobalAssemblyCache)
            {
                return new AssemblyNameRef() { name = assembly.GetName() };
            }
            else
            {
                // Any other assembly is referred to by its location, which is empty for assemblies
                // loaded from bytes.
                return new AssemblyFileRef() { fileName = assembly.Location };
            }
        }
    }
}
