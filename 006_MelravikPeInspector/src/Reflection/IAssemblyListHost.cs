using System.Reflection;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// What the dependency index, the graphs and the sandbox need from the document that holds an
    /// assembly list.
    /// </summary>
    public interface IAssemblyListHost
    {
        AssemblyList AssemblyList { get; }

        DependencyIndex DependencyIndex { get; }

        AssemblyIndex GetAssemblyIndex(Assembly assembly);

        IAssemblyLoadContext LoadContext { get; }
    }
}
