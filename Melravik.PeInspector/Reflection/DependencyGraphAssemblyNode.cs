using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// An assembly in an assembly dependency graph; children are headed as the views show them.
    /// </summary>
    public class DependencyGraphAssemblyNode : DependencyGraphNode<Assembly>
    {
        public DependencyGraphAssemblyNode(Assembly assembly, string heading, string iconKey, Func<Assembly, ProgressInfo, IEnumerable<Assembly>> dependencyDelegate)
            : base(assembly, heading, iconKey, dependencyDelegate)
        {
        }

        protected override DependencyGraphNode CreateChildNode(Assembly dependency)
        {
            return new DependencyGraphAssemblyNode(dependency, MemberViewInfo.GetMemberViewInfo(dependency).Heading, MetadataIconKeys.Assembly, DependencyDelegate);
        }
    }
}
