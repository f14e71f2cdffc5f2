using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The assembly at the root of an <see cref="AssemblyMemberDependencyGraph"/>; its children are
    /// member nodes, headed and iconed as the member views show them.
    /// </summary>
    public class DependencyGraphAssemblyMemberNode : DependencyGraphNode<Assembly, MemberInfo>
    {
        public DependencyGraphAssemblyMemberNode(Assembly assembly, string heading, string iconKey, Func<Assembly, ProgressInfo, IEnumerable<MemberInfo>> rootDependencyDelegate, Func<MemberInfo, ProgressInfo, IEnumerable<MemberInfo>> dependencyDelegate)
            : base(assembly, heading, iconKey, rootDependencyDelegate, dependencyDelegate)
        {
        }

        protected override DependencyGraphNode CreateChildNode(MemberInfo dependency)
        {
            var viewInfo = MemberViewInfo.GetMemberViewInfo(dependency);
            return new DependencyGraphMemberNode(dependency, viewInfo.Heading, viewInfo.IconKey, DependencyDelegate);
        }
    }
}
