using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Queries the members that an assembly leads to (e.g. its root types), then the dependencies
	/// of each member.
	/// </summary>
	public class AssemblyMemberDependencyGraph : DependencyGraph<Assembly, MemberInfo>
	{
		/// <summary>
		/// The root delegate gives the assembly's members; the dependency delegate is used for
		/// every level below them.
		/// </summary>
		public AssemblyMemberDependencyGraph(Assembly rootAssembly, UiString title, Func<Assembly, ProgressInfo, IEnumerable<MemberInfo>> rootDependencyDelegate, Func<MemberInfo, ProgressInfo, IEnumerable<MemberInfo>> dependencyDelegate)
		 : base(rootAssembly, title, rootDependencyDelegate, dependencyDelegate)
		{
		}

		protected override DependencyGraphNode CreateRootNode()
		{
			// The graph title also serves as the root node's heading.
			return new DependencyGraphAssemblyMemberNode(RootMember, (string)Title, MetadataIconKeys.Assembly, RootDependencyDelegate, DependencyDelegate);
		}
	}
}
