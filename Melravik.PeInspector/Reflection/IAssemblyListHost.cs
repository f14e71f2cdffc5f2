using System.Reflection;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// What the assembly list document offers to the parts that work on all of its assemblies:
    /// the list, its load context, the per-assembly indexes and the dependency index.
    /// </summary>
    public interface IAssemblyListHost
    {
        AssemblyList AssemblyList { get; }

        DependencyIndex DependencyIndex { get; }

        AssemblyIndex GetAssemblyIndex(Assembly assembly);

        IAssemblyLoadContext LoadContext { get; }
    }
}
