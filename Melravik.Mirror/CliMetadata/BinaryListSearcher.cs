using System;
using System.Collections.Generic;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Finds items by key in a list sorted by that key, such as the NestedClass, ClassLayout,
    /// EventMap and PropertyMap tables by their owning type.
    /// </summary>
    public class BinaryListSearcher<TItem, TKey>
    {
        private readonly IList<TItem> items;
        private readonly Func<TItem, TKey> keySelector;
        private readonly IComparer<TKey> comparer = Comparer<TKey>.Default;

        public BinaryListSearcher(IList<TItem> items, Func<TItem, TKey> keySelector)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            this.items = items;
            this.keySelector = keySelector;
        }

        /// <summary>
        /// Returns the index of an item with the key, or −1 when there is none.
        /// </summary>
        public int FindIndex(TKey key)
        {
            int low = 0, high = items.Count - 1;
            while (low <= high)
            {
                var middle = low + (high - low) / 2;
                var order = comparer.Compare(keySelector(items[middle]), key);
                if (order == 0)
                    return middle;
                if (order < 0)
                    low = middle + 1;
                else
                    high = middle - 1;
            }

            return -1;
        }

        /// <summary>
        /// Returns an item with the key, or the default (null) when there is none.
        /// </summary>
        public TItem FindItem(TKey key)
        {
            var index = FindIndex(key);
            return index < 0 ? default(TItem) : items[index];
        }
    }
}
