using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Melravik.Controls
{
    /// <summary>
    /// Implements a general-purpose layout control derived from <see cref="Panel"/> that maps a collection of 
    /// <see cref="TreemapItem"/> as nodes in a tree structure onto the available display area.
    /// </summary>
    /// <remarks>
    /// This panel allows data visualization of an arbitrary number of children that each have a <see cref="TreemapItem.LeafSize"/> computed.
    /// <see cref="TreemapItem"/> that are not leaf nodes compute size as aggregate of its child <see cref="TreemapItem"/>.
    /// </remarks>
    public class TreemapPanel : Panel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _branchSize;
        public float BranchSize
        {
            get { return _branchSize; }
            private set { _branchSize = value; }
        }

        private TreemapItem[] _orderedItems;
        private int _mapVersion;

        static TreemapPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreemapPanel), new FrameworkPropertyMetadata(typeof(TreemapPanel)));
            SnapsToDevicePixelsProperty.OverrideMetadata(typeof(TreemapPanel), new FrameworkPropertyMetadata(true));
        }

        public TreemapPanel() { }

        /// <summary>
        /// Computes a sized rectangle for a tile with the given percentage, ref-updating <paramref name="layoutRect"/> as it shrinks.
        /// </summary>
        /// <param name="percentage">Percentage of total size allocated for this tile.</param>
        /// <param name="isHorizontal">If true, indicates horizontal ordering.</param>
        /// <param name="layoutRect">A bounding rectangle that determines the area for positioning tiles; 
        /// this is a <see langword="ref"/> parameter that is updated to the remaining area in the rectangle.</param>
        /// <param name="aspectRatio">Returns the aspect ratio for the tile.</param>
        private Rect CalculateItemRect(float percentage, bool isHorizontal, ref Rect layoutRect, out float aspectRatio)
        {
            // Clamps to 0..1 so rounding or float drift never yields a tile larger than the
            // remaining area.
            percentage = Math.Max(0, Math.Min(1, percentage));
            Rect itemRect;
            if (isHorizontal)
            {
                // Rounding to whole pixels keeps tile edges on device pixels; e.g. 301 wide at 0.5
                // gives 151, leaving 150.
                var width = (float)Math.Round(layoutRect.Width * percentage);
                itemRect = new Rect(layoutRect.Left, layoutRect.Top, width, layoutRect.Height);
                layoutRect = new Rect(itemRect.Right, layoutRect.Top, layoutRect.Width - width, layoutRect.Height);
                // Ratio is measured across the row direction; a zero-width tile gives infinity,
                // which always ends the row.
                aspectRatio = (float)(itemRect.Height / itemRect.Width);
            }
            else
            {
                var height = Math.Round(layoutRect.Height * percentage);
                itemRect = new Rect(layoutRect.Left, layoutRect.Top, layoutRect.Width, height);
                layoutRect = new Rect(layoutRect.Left, itemRect.Bottom, layoutRect.Width, layoutRect.Height - height);
                aspectRatio = (float)(itemRect.Width / itemRect.Height);
            }
            return itemRect;
        }

        /// <summary>
        /// Computes a squarified layout and sizing of <see cref="FrameworkElement"/> items 
        /// contained in this <see cref="TreemapPanel"/>.
        /// </summary>
        /// <param name="items">Collection of <see cref="TreemapItem"/> to arrange.</param>
        /// <param name="layoutRect">The area available for arranging this tile.</param>
        /// <param name="remainingSize">The remaining size of the box.</param>
        private void SquareArrange(IEnumerable<TreemapItem> items, Rect layoutRect, float remainingSize)
        {
            var version = _mapVersion;
            // Rows are laid along the longer side of the remaining rectangle.
            var isHorizontal = (layoutRect.Width > layoutRect.Height); // boolean to indicate layout orientation
            var rowItems = new List<TreemapItem>(); // final row item at the end of the current layout direction
            var sumSize = 0F; // sum size of current row
            float bestAspect = float.PositiveInfinity; // worst aspect of item sized squarified in end of row
            Rect itemRect = default, aspectRect = default;
            foreach (var item in items)
            {
                while (true)
                {
                    // A newer Map run bumped _mapVersion, so this stale pass stops without
                    // arranging more rows.
                    if (_mapVersion != version) return; // not the same version, cancel operation
                    var itemSize = sumSize + item._branchSize;
                    float itemAspect;
                    var remainder = layoutRect;
                    var nextRect = CalculateItemRect(itemSize / remainingSize, isHorizontal, ref remainder, out itemAspect);
                    // Divides by the tile count so the ratio approximates one tile within the row,
                    // then folds it to at least 1 so wide and tall are compared alike.
                    itemAspect /= (rowItems.Count + 1);
                    if (itemAspect < 1) itemAspect = 1 / itemAspect;
                    // Adding this item would worsen the row, so the row is fixed and the same item
                    // is retried against the leftover area on the next loop.
                    if (itemAspect > bestAspect)
                    {
                        // Measure and Arrange must run on the UI thread; this call blocks the
                        // background thread until the row is placed.
                        Dispatcher.Invoke(new Action<IEnumerable<TreemapItem>, Rect, float>(LinearArrange), DispatcherPriority.Background, rowItems, itemRect, sumSize);
                        rowItems.Clear();
                        bestAspect = float.PositiveInfinity;
                        layoutRect = aspectRect;
                        remainingSize -= sumSize;
                        isHorizontal = (layoutRect.Width > layoutRect.Height);
                        sumSize = 0;
                    }
                    else
                    {
                        rowItems.Add(item);
                        sumSize = itemSize;
                        bestAspect = itemAspect;
                        itemRect = nextRect;
                        aspectRect = remainder;
                        break;
                    }
                }
            }
            // The last row takes the whole remaining rectangle, absorbing rounding leftovers.
            if (rowItems.Count > 0) Dispatcher.Invoke(new Action<IEnumerable<TreemapItem>, Rect, float>(LinearArrange), DispatcherPriority.Background, rowItems, layoutRect, sumSize);
        }

        /// <summary>
        /// Computes a linear layout and sizing of <see cref="FrameworkElement"/> items 
        /// contained in this <see cref="TreemapPanel"/>.
        /// </summary>
        /// <param name="items">Collection of <see cref="TreemapItem"/> to arrange.</param>
        /// <param name="layoutRect">The area available for arranging this tile.</param>
        /// <param name="remainingSize">The remaining size of the box.</param>
        private void LinearArrange(IEnumerable<TreemapItem> items, Rect layoutRect, float remainingSize)
        {
            var isHorizontal = (layoutRect.Width > layoutRect.Height);
            foreach (var item in items)
            {
                var itemSize = item._branchSize;
                // Zero or negative sizes get no rectangle and do not reduce remainingSize.
                if (itemSize <= 0) continue;
                Rect nextRect;
                // The last item of a row fills what is left exactly instead of being rounded.
                if (itemSize == remainingSize) nextRect = layoutRect;
                else
                {
                    float aspect;
                    nextRect = CalculateItemRect(itemSize / remainingSize, isHorizontal, ref layoutRect, out aspect);
                }
                item.Measure(nextRect.Size);
                item.Arrange(nextRect);
                remainingSize -= itemSize;
            }
        }

        private static void MeasureArrange(FrameworkElement element, Rect rect)
        {
            element.Measure(rect.Size);
            element.Arrange(rect);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Sorted largest first, which the squarified row building and the small-item filter
            // both rely on.
            _orderedItems = Children.OfType<TreemapItem>().OrderByDescending(item => item._branchSize).ToArray();
            var baseRect = base.MeasureOverride(availableSize);
            return baseRect;
        }

        public event EventHandler Remap;
        protected virtual void OnRemap()
        {
            // Invalidates any Map still running from an earlier arrange.
            ++_mapVersion;
            // Layout runs off the UI thread, reading RenderSize and the sorted snapshot taken in
            // MeasureOverride.
            new Thread(Map) { Name = "TreemapPanel.Map" }.Start();
            if (null != Remap) Remap(this, EventArgs.Empty);
        }

        private void Map()
        {
            var sz = RenderSize;
            var items = _orderedItems;
            var totalSize = (float)(sz.Width * sz.Height);
            // Minimum pixel area for a tile; smaller items are dropped.
            var TilesPerBox = 100f;
            var boxRoot = new Rect(new Point(0, 0), sz);
            var filteredItems = new List<TreemapItem>(items.Length);
            var size = 0F;
            foreach (var child in items)
            {
                var cSize = child._branchSize;
                if (cSize == 0) continue;
                if (size > 0)
                {
                    // Estimates the item's area against the running total of the larger items kept
                    // so far; e.g. 800x600 = 480000 px, size 10000 and cSize 1 gives 48 px, which
                    // is dropped.
                    var itemArea = totalSize * (cSize / size);
                    if (itemArea < TilesPerBox) continue;
                }
                filteredItems.Add(child);
                size += cSize;
            }
            if (filteredItems.Count > 0 && size > 0) SquareArrange(filteredItems, boxRoot, size);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Every arrange pass starts a new background layout; the base arrange runs right away
            // with no computed tiles.
            OnRemap();
            return base.ArrangeOverride(finalSize);
        }
    }
}
