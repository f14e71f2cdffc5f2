/*
 * Lays out one content child in the middle of a set of regions docked to its edges. Adding items
 * to Regions or removing them attaches or detaches them as visual and logical children and records
 * them in _attachedRegions. A size change in any attached region requests a new arrange. During
 * arrange, each region is cut from the remaining rectangle in collection order, and the child gets
 * whatever is left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melravik.Controls {
    public class DockView : Decorator {
        static DockView() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DockView), new FrameworkPropertyMetadata(typeof(DockView)));
        }

        public DockView() {
            _regions = new ObservableCollection<DockRegion>();
            _regions.CollectionChanged += new NotifyCollectionChangedEventHandler(regions_CollectionChanged);
        }

        private void regions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach (DockRegion region in e.NewItems) {
                        OnDockRegionAdded(region);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (DockRegion region in e.OldItems) {
                        OnDockRegionRemoved(region);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (DockRegion region in e.NewItems) {
                        OnDockRegionAdded(region);
                    }
                    foreach (DockRegion region in e.OldItems) {
                        OnDockRegionRemoved(region);
                    }
                    break;
                // A Reset can arrive without OldItems, as after Clear. In that case the regions to
                // detach are found by comparing the attached list with what is still in the
                // collection.
                case NotifyCollectionChangedAction.Reset:
                    if (e.OldItems != null) {
                        foreach (DockRegion region in e.OldItems) {
                            OnDockRegionRemoved(region);
                        }
                    } else {
                        // ToArray takes a copy because OnDockRegionRemoved removes entries from
                        // _attachedRegions while it is being walked.
                        foreach (DockRegion region in _attachedRegions.ToArray()) {
                            if (!_regions.Contains(region)) OnDockRegionRemoved(region);
                        }
                    }
                    break;
            }
        }

        protected virtual void OnDockRegionAdded(DockRegion region) {
            AddVisualChild(region);
            AddLogicalChild(region);
            _attachedRegions.Add(region);
            region.SizeChanged += new SizeChangedEventHandler(region_SizeChanged);
        }

        private void region_SizeChanged(object sender, SizeChangedEventArgs e) {
            InvalidateArrange();
        }

        protected virtual void OnDockRegionRemoved(DockRegion region) {
            RemoveVisualChild(region);
            RemoveLogicalChild(region);
            _attachedRegions.Remove(region);
        }

        public Collection<DockRegion> Regions {
            get { return _regions; }
        }

        protected override Visual GetVisualChild(int index) {
            // Child, when present, is visual child 0 and the regions follow. With a child and two
            // regions the count is 3, and index 2 maps to Regions[1].
            if (index == 0 && Child != null) return Child;
            else return Regions[index - base.VisualChildrenCount];
        }

        protected override int VisualChildrenCount {
            get {
                return Regions.Count + base.VisualChildrenCount;
            }
        }

        /// <summary>
        /// Cuts a strip of the given width or height from the named side of rc, returns that strip
        /// and shrinks rc in place to the remainder. A Left split of a 300x200 rect at the origin
        /// with width 50 returns (0,0,50,200) and leaves rc at (50,0,250,200).
        /// </summary>
        private Rect SplitRect(ref Rect rc, Dock dock, double width, double height) {
            var child = default(Rect);
            switch (dock) {
                case Dock.Bottom: child = new Rect(rc.Left, rc.Bottom - height, rc.Width, height); rc = new Rect(rc.Left, rc.Top, rc.Width, rc.Height - height); break;
                case Dock.Left: child = new Rect(rc.Left, rc.Top, width, rc.Height); rc = new Rect(rc.Left + width, rc.Top, rc.Width - width, rc.Height); break;
                case Dock.Right: child = new Rect(rc.Right - width, rc.Top, width, rc.Height); rc = new Rect(rc.Left, rc.Top, rc.Width - width, rc.Height); break;
                case Dock.Top: child = new Rect(rc.Left, rc.Top, rc.Width, height); rc = new Rect(rc.Left, rc.Top + height, rc.Width, rc.Height - height); break;
            }
            return child;
        }

        protected override Size ArrangeOverride(Size arrangeSize) {
            var size = arrangeSize;
            var layout = new Rect(new Point(), size);
            var actualChildSize = default(Size);
            var frameworkElement = this.Child as FrameworkElement;
            // The child's MinWidth and MinHeight are held back from each region, so the space left
            // for the child stays at least that large whenever the view is big enough. If the
            // child is not a FrameworkElement, nothing is held back.
            if (frameworkElement != null) actualChildSize = new Size(frameworkElement.MinWidth, frameworkElement.MinHeight);
            foreach (var region in Regions) {
                // For example, with 300 of width remaining, a child MinWidth of 100 and a region
                // Width of 250, the region gets 200. SplitRect uses only the measure that matches
                // the region's side.
                var actualWidth = Math.Max(0, Math.Min(region.Width, layout.Width - actualChildSize.Width));
                var actualHeight = Math.Max(0, Math.Min(region.Height, layout.Height - actualChildSize.Height));
                var dockRegionLayout = SplitRect(ref layout, region.Dock, actualWidth, actualHeight);
                region.Arrange(dockRegionLayout);
            }
            if (this.Child != null) this.Child.Arrange(layout);
            return size;
        }

        private ObservableCollection<DockRegion> _regions;

        /// <summary>
        /// Records which regions are actually attached, because after a Reset the collection no
        /// longer shows which ones were.
        /// </summary>
        private readonly List<DockRegion> _attachedRegions = new List<DockRegion>();
    }
}
