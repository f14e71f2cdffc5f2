using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A member in a member dependency graph; its children are headed and iconed as the member
    /// views show them.
    /// </summary>
    public class DependencyGraphMemberNode : DependencyGraphNode<MemberInfo>
    {
        public DependencyGraphMemberNode(MemberInfo member, string heading, string iconKey, Func<MemberInfo, ProgressInfo, IEnumerable<MemberInfo>> dependencyDelegate)
            : base(member, heading, iconKey, dependencyDelegate)
        {
        }

        protected override DependencyGraphNode CreateChildNode(MemberInfo dependency)
        {
            var viewInfo = MemberViewInfo.GetMemberViewInfo(dependency);
            return new DependencyGraphMemberNode(dependency, viewInfo.Heading, viewInfo.IconKey, DependencyDelegate);
        }
    }
}
