/*
 * Exposes one named manifest resource of an assembly, whose stream the assembly opens directly
 * from its manifest.
 */
using System.IO;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A resource of the assembly's manifest.
    /// </summary>
    public class AssemblyManifestResource : AssemblyResource
    {
        public AssemblyManifestResource(Assembly assembly, string name)
            : base(assembly, name)
        {
        }

        public override Stream OpenStream()
        {
            // Gives null, not an empty stream, when the assembly has no manifest resource of this
            // name.
            return Assembly.GetManifestResourceStream(Name);
        }
    }
}
