using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A key with its elements, as the dependency index groups the dependencies of one member.
    /// The elements are enumerated as given, each time.
    /// </summary>
    public class Grouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        private readonly IEnumerable<TElement> _elements;

        public Grouping(TKey key, IEnumerable<TElement> elements)
        {
            if (elements == null)
                throw new System.ArgumentNullException("elements");

            Key = key;
            _elements = elements;
        }

        public TKey Key { get; private set; }

        public IEnumerator<TElement> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
