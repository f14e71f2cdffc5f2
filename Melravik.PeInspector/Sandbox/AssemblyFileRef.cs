using System;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Sandbox
{
    /// <summary>
    /// Instances of this type, when passed across application domain boundaries,
    /// refer to an assembly on disk by its file name.
    /// </summary>
    [Serializable]
    class AssemblyFileRef : AssemblyRef
    {
        /// <summary>
        /// Full path of the assembly on disk, taken from its location when the reference was
        /// created.
        /// </summary>
        internal string fileName;

        /// <summary>
        /// The assembly is loaded again from this path in the target load context, so the file must
        /// still exist there.
        /// </summary>
        internal override System.Reflection.Assembly Resolve(IAssemblyLoadContext loadContext)
        {
            if (loadContext == null) throw new ArgumentNullException("loadContext");
            return loadContext.LoadAssemblyFile(fileName);
        }
    }
}
