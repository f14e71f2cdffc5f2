using System;

namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// Matches a node of type <typeparamref name="T"/> for which the predicate is true.
    /// </summary>
    internal class DelegatedTemplate<T> : NodeTemplate<T>
    {
        public DelegatedTemplate(Func<T, bool> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            this.Predicate = predicate;
        }

        public Func<T, bool> Predicate { get; private set; }

        public override bool Inspect(object node)
        {
            return node is T && this.Predicate((T)node);
        }
    }
}
