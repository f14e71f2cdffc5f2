using System.Collections.Generic;

namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// A template used at several places of one pattern, which must find the same node at each:
    /// the first match (type and member templates) captures the node, and every later match must
    /// also be equal to it by the comparer.
    /// </summary>
    internal class BackreferenceTemplate<T> : NodeTemplate<T>
    {
        private bool _hasCapture;

        public BackreferenceTemplate(MemberTemplate[] memberTemplates)
            : this(memberTemplates, null)
        {
        }

        public BackreferenceTemplate(MemberTemplate[] memberTemplates, IEqualityComparer<T> comparer)
        {
            this.Template = new ObjectTemplate<T>(memberTemplates);
            this.Comparer = comparer ?? EqualityComparer<T>.Default;
        }

        public ObjectTemplate<T> Template { get; private set; }

        public IEqualityComparer<T> Comparer { get; private set; }

        public T CapturedValue { get; private set; }

        public override bool Inspect(object node)
        {
            if (!this.Template.Inspect(node))
                return false;

            if (_hasCapture)
                return this.Comparer.Equals(this.CapturedValue, (T)node);

            this.CapturedValue = (T)node;
            _hasCapture = true;
            return true;
        }
    }
}
