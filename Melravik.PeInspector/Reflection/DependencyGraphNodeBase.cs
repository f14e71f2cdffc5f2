using System.Collections.Generic;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A node of a <see cref="DependencyGraph"/>: a heading and an icon key for the view, the
    /// member or assembly it stands for, and its child nodes.
    /// </summary>
    public abstract class DependencyGraphNode
    {
        protected DependencyGraphNode(string heading, string iconKey)
        {
            Heading = heading;
            IconKey = iconKey;
        }

        public string Heading { get; private set; }

        public string IconKey { get; private set; }

        public abstract object Target { get; }

        /// <summary>
        /// Computes the children, which may take long: it runs off the UI thread and reports to
        /// <paramref name="progress"/> when it is not null.
        /// </summary>
        public abstract IEnumerable<DependencyGraphNode> GetChildNodes(ProgressInfo progress);
    }
}
