/*
 * Specializes the dependency graph for members of any kind, rooting it at a member node that
 * follows the caller's dependency delegate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Queries the dependencies of a member.
	/// </summary>
	public class MemberDependencyGraph : DependencyGraph<MemberInfo>
	{
		public MemberDependencyGraph(MemberInfo rootMember, UiString title, Func<MemberInfo, ProgressInfo, IEnumerable<MemberInfo>> dependencyDelegate)
		 : base(rootMember, title, dependencyDelegate)
		{
		}
		
		protected override DependencyGraphNode<MemberInfo> CreateRootNode()
		{
			// Unlike the assembly graph, the icon key depends on the root member's kind through
			// MemberViewInfo.GetMemberIconKey.
			return new DependencyGraphMemberNode(RootMember, (string)Title, MemberViewInfo.GetMemberIconKey(RootMember), DependencyDelegate);
		}
	}
}
