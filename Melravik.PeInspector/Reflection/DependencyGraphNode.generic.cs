using System;
using System.Collections.Generic;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Node whose children come from the dependency delegate applied to the wrapped member; the
    /// same delegate serves every level. Subclasses decide how each child item becomes a node.
    /// </summary>
    public abstract class DependencyGraphNode<TNode> : DependencyGraphNode
    {
        private readonly TNode _member;

        protected DependencyGraphNode(TNode member, string heading, string iconKey, Func<TNode, ProgressInfo, IEnumerable<TNode>> dependencyDelegate)
            : base(heading, iconKey)
        {
            if (member == null)
                throw new ArgumentNullException("member");
            if (dependencyDelegate == null)
                throw new ArgumentNullException("dependencyDelegate");

            _member = member;
            DependencyDelegate = dependencyDelegate;
        }

        public Func<TNode, ProgressInfo, IEnumerable<TNode>> DependencyDelegate { get; private set; }

        public override object Target
        {
            get { return _member; }
        }

        /// <summary>
        /// A null result of the delegate (a member of a kind the query does not apply to) means
        /// no children.
        /// </summary>
        public override IEnumerable<DependencyGraphNode> GetChildNodes(ProgressInfo progress)
        {
            var dependencies = DependencyDelegate(_member, progress);
            var nodes = new List<DependencyGraphNode>();
            if (dependencies != null)
            {
                foreach (var dependency in dependencies)
                    nodes.Add(CreateChildNode(dependency));
            }
            return nodes;
        }

        protected abstract DependencyGraphNode CreateChildNode(TNode dependency);
    }
}
