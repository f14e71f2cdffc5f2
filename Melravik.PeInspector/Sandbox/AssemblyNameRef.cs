using System;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Sandbox
{
    /// <summary>
    /// Instances of this type, when passed across application domain boundaries,
    /// refer to an assembly by its assembly name, resolved through a load context.
    /// </summary>
    [Serializable]
    class AssemblyNameRef : AssemblyRef
    {
        /// <summary>
        /// Identity of a globally shared assembly, captured from the loaded assembly's name.
        /// </summary>
        internal System.Reflection.AssemblyName name;

        /// <summary>
        /// Resolution goes by identity rather than by path, so the load context decides which copy
        /// is loaded.
        /// </summary>
        internal override System.Reflection.Assembly Resolve(IAssemblyLoadContext loadContext)
        {
            return loadContext.LoadAssembly(name);
        }
    }
}
