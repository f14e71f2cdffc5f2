using System.Collections.Generic;

namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// Matches a node equal to the given value, by the comparer or else by the type's default
    /// equality.
    /// </summary>
    internal class NodeEqualityTemplate<T> : NodeTemplate<T>
    {
        public NodeEqualityTemplate(T value)
            : this(value, null)
        {
        }

        public NodeEqualityTemplate(T value, IEqualityComparer<T> comparer)
        {
            this.Value = value;
            this.Comparer = comparer ?? EqualityComparer<T>.Default;
        }

        public T Value { get; private set; }

        public IEqualityComparer<T> Comparer { get; private set; }

        public override bool Inspect(object node)
        {
            if (node == null)
                return this.Value == null;

            return node is T && this.Comparer.Equals((T)node, this.Value);
        }
    }
}
