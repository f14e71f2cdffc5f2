/*
 * Specializes the dependency graph for assemblies, so its root node is an assembly node built from
 * the root assembly, the title and the caller's dependency delegate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Queries the dependencies of an assembly.
	/// </summary>
	public class AssemblyDependencyGraph : DependencyGraph<Assembly>
	{
		public AssemblyDependencyGraph(Assembly rootAssembly, UiString title, Func<Assembly, ProgressInfo, IEnumerable<Assembly>> dependencyDelegate)
		 : base(rootAssembly, title, dependencyDelegate)
		{
		}
		
		protected override DependencyGraphNode<Assembly> CreateRootNode()
		{
			// The title is converted to a string for the heading, and the assembly icon key is
			// used whatever the assembly is.
			return new DependencyGraphAssemblyNode(RootMember, (string)Title, MetadataIconKeys.Assembly, DependencyDelegate);
		}
	}
}
