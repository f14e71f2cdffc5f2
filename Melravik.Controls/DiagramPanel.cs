/*
 * Lays out DiagramItem children as top-down trees and draws lines between them. Measuring runs in
 * two passes. First, MeasureDepth walks connectors from every child and stores a depth on each
 * element. Then MeasureBranch recursively sizes the subtree of each depth-0 element, storing the
 * result in BranchSize and, for DiagramItems, in SubbranchSize. ArrangeBranch reads those stored
 * sizes to center heads over their children, so arranging depends on a measure pass having run
 * first. After arranging, RouteConnectors builds a path geometry for each stroked connector, and
 * OnRender draws the stored geometries.
 */
namespace Melravik.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Collections.Generic;
    using System.Windows.Media;
    using System.Linq;

    public class DiagramPanel : Panel {

        /// <summary>
        /// Depth of an element in the connector tree. The default -1 marks an element that no walk
        /// has reached yet, and only elements left at 0 are laid out as roots.
        /// </summary>
        internal static readonly DependencyProperty DepthProperty = DependencyProperty.RegisterAttached("Depth",
            typeof(int), typeof(DiagramPanel), new UIPropertyMetadata(-1));
        /// <summary>
        /// Width and height of an element together with everything laid out beneath it.
        /// MeasureBranch writes it and ArrangeBranch reads it to center the head.
        /// </summary>
        internal static readonly DependencyProperty BranchSizeProperty = DependencyProperty.RegisterAttached("BranchSize",
            typeof(Size), typeof(DiagramPanel), new UIPropertyMetadata(default(Size)));

        static DiagramPanel() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagramPanel),
                 new FrameworkPropertyMetadata(typeof(DiagramPanel)));
        }

        /// <summary>
        /// Resolves a connector target to an element in this panel. It returns the target itself
        /// when that is a FrameworkElement; otherwise, when this panel hosts an ItemsControl's
        /// items, it returns the generated container for that data item. It returns null when
        /// neither applies.
        /// </summary>
        private FrameworkElement GetTargetElement(object item) {
            var root = ItemsControl.GetItemsOwner(this);
            var element = item as FrameworkElement;
            if (element == null && root != null && this.IsItemsHost) {
                element = root.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            }
            return element;
        }

        protected override Size MeasureOverride(Size availableSize) {
            var usedSize = default(Size);

            // Resets every depth to -1, so depths left from an earlier pass cannot stop
            // MeasureDepth from revisiting an element.
            foreach (UIElement c in this.Children) {
                c.ClearValue(DiagramPanel.DepthProperty);
            }

            var ancestors = new Stack<DiagramItem>();
            // Each child starts a walk at depth 0. A child already reached from another element
            // keeps its larger depth and returns at once.
            foreach (UIElement c in this.Children) {
                MeasureDepth(c, 0, ancestors);
            }

            var measuredElements = new List<UIElement>(this.Children.Count);
            foreach (UIElement c in this.Children) {
                // Only roots start a branch, and deeper elements are measured inside their root's
                // branch. The list stops an element from being measured twice.
                if (DiagramPanel.GetDepth(c) == 0 && !measuredElements.Contains(c)) {
                    var branchSize = MeasureBranch(availableSize, c, 0, measuredElements);
                    // Branches sit side by side with a gap of 12 after each, so three roots 50, 80
                    // and 30 wide give a width of 196.
                    usedSize.Width += branchSize.Width + 12.0;
                    usedSize.Height = Math.Max(usedSize.Height, branchSize.Height);
                }
            }
            return usedSize;
        }

        /// <summary>
        /// Gives each element the largest depth along any connector path that reaches it. The
        /// ancestors stack holds the DiagramItems on the current path, so a connector pointing back
        /// into that path is not followed and cycles do not recurse forever. Example: with A→B, A→C
        /// and C→B and child order A, B, C, the walk from A gives B depth 1, then C depth 1, then
        /// raises B to 2 through C. The later walks from B and C return at once, leaving A as the
        /// only root.
        /// </summary>
        protected virtual void MeasureDepth(UIElement headElement, int headDepth, Stack<DiagramItem> ancestors) {
            if (headElement == null)
                throw new ArgumentNullException("headElement");
            if (ancestors == null)
                throw new ArgumentNullException("ancestors");

            var depth = DiagramPanel.GetDepth(headElement);

            // An element already at this depth or deeper is not revisited; a smaller stored depth
            // is raised and its targets are walked again.
            if (depth >= headDepth)
                return;

            DiagramPanel.SetDepth(headElement, headDepth);

            var diag = headElement as DiagramItem;
            if (diag != null && diag.Connectors != null) {
                // Pushed before visiting the targets and popped after, so the stack matches the
                // current path.
                ancestors.Push(diag);
                foreach (var c in diag.Connectors) {
                    var targetElement = this.GetTargetElement(c.TargetItem);

                    if (targetElement != null && !ancestors.Contains<UIElement>(targetElement)) {
                        MeasureDepth(targetElement, headDepth + 1, ancestors);
                    }
                }
                ancestors.Pop();
            }
        }

        /// <summary>
        /// Measures a head element and, recursively, its targets one level below, then stores and
        /// returns the size of the whole branch. Width is the larger of the head width and the sum
        /// of the child widths, each plus 12. Height is the head, a gap of 12, then the tallest
        /// child. Example: a 40x20 head with two 30x10 leaf children gives a child row 84 wide and
        /// 10 high, so the branch is 84x42.
        /// </summary>
        protected virtual Size MeasureBranch(Size availableSize, UIElement headElement, int headDepth, List<UIElement> measuredElements) {
            headElement.Measure(availableSize);
            var headSize = headElement.DesiredSize;
            measuredElements.Add(headElement);

            var branchSpacing = new Size(12.0, 12.0);

            Size branchSize;

            var diag = headElement as DiagramItem;
            if (diag != null && diag.Connectors != null) {
                double subWidth = 0;
                double subHeight = 0;
                var depth = headDepth + 1;

                foreach (var c in diag.Connectors) {
                    if (c.TargetItem != null) {
                        var targetElement = this.GetTargetElement(c.TargetItem);

                        if (targetElement != null && !measuredElements.Contains(targetElement)) {
                            // Only targets whose depth is exactly one more are placed under this
                            // head. A target with a greater depth is left for the element one
                            // level above it.
                            if (DiagramPanel.GetDepth(targetElement) == depth) {
                                var subSize = MeasureBranch(availableSize, targetElement, depth, measuredElements);
                                subHeight = Math.Max(subHeight, subSize.Height);
                                subWidth += subSize.Width + branchSpacing.Width;
                            }
                        }
                    }
                }
                // With no measured children, or only children of zero height, the branch is just
                // the head.
                branchSize = subHeight == 0 ? headSize : new Size(
                    Math.Max(headSize.Width, subWidth),
                    headSize.Height + branchSpacing.Height + subHeight);
                // Stored for ArrangeBranch, which centers the row of children inside the branch
                // width.
                diag.SubbranchSize = new Size(subWidth, subHeight);
            }
            else {
                branchSize = headSize;
            }
            DiagramPanel.SetBranchSize(headElement, branchSize);
            return branchSize;
        }

        /// <summary>
        /// Places the roots left to right from the origin, using the same spacing as measuring. It
        /// then routes connectors, which needs the final layout positions, and invalidates
        /// rendering so the new geometries get drawn.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize) {
            var usedSize = default(Size);

            var branchSpacing = new Size(12.0, 12.0);

            var arrangePoint = default(Point);

            var arrangedElements = new List<FrameworkElement>(this.Children.Count);
            foreach (FrameworkElement c in this.Children) {
                if (DiagramPanel.GetDepth(c) == 0 && !arrangedElements.Contains(c)) {
                    var branchSize = ArrangeBranch(arrangePoint, c, 0, arrangedElements);
                    // Roots are spaced 12 apart, and MeasureOverride sums their widths with
                    // that spacing.
                    arrangePoint.X += branchSize.Width + branchSpacing.Width;
                    usedSize.Width += branchSize.Width + branchSpacing.Width;
                    usedSize.Height = Math.Max(usedSize.Height, branchSize.Height);
                }
            }

            this.RouteConnectors();
            this.InvalidateVisual();

            return arrangeSize;
        }

        /// <summary>
        /// Places the head centered at the top of its branch, then lays its children in a row that
        /// starts 12 below the head. The row is offset by half the difference between the branch
        /// width and the subbranch width. Example: with a branch 84 wide, a head 40 wide and a
        /// subbranch 84 wide, the head goes at x+22, the first child at x and the second at x+42.
        /// The depth and visited checks match MeasureBranch, so the children placed are the ones
        /// that were sized.
        /// </summary>
        protected virtual Size ArrangeBranch(Point arrangePoint, FrameworkElement rootElement, int headDepth, List<FrameworkElement> arrangedElements) {

            var branchSize = DiagramPanel.GetBranchSize(rootElement);
            var headSize = rootElement.DesiredSize;

            var headPoint = new Rect(new Point(arrangePoint.X + (branchSize.Width - headSize.Width) / 2, arrangePoint.Y), headSize);

            rootElement.Arrange(headPoint);
            arrangedElements.Add(rootElement);

            var branchSpacing = new Size(12.0, 12.0);

            var diag = rootElement as DiagramItem;
            if (diag != null && diag.Connectors != null) {
                arrangePoint.X += (branchSize.Width - diag.SubbranchSize.Width) / 2;
                arrangePoint.Y += branchSpacing.Height + headSize.Height;

                double subWidth = 0;
                double subHeight = 0;
                var depth = headDepth + 1;
                foreach (var c in diag.Connectors) {
                    if (c.TargetItem != null) {
                        var targetElement = this.GetTargetElement(c.TargetItem);

                        if (targetElement != null && !arrangedElements.Contains(targetElement)) {
                            if (DiagramPanel.GetDepth(targetElement) == depth) {
                                var subSize = ArrangeBranch(arrangePoint, targetElement, depth, arrangedElements);
                                subHeight = Math.Max(subHeight, subSize.Height);
                                subWidth += subSize.Width + branchSpacing.Width;
                                // Advances by the child's branch width plus the gap, mirroring how
                                // subWidth was summed during measuring.
                                arrangePoint.X += subSize.Width + branchSpacing.Width;
                            }
                        }
                    }
                }
                branchSize = subHeight == 0 ? headSize : new Size(Math.Max(headSize.Width, subWidth), headSize.Height + branchSpacing.Height + subHeight);
            }
            else {
                branchSize = headSize;
            }
            return branchSize;
        }

        internal static int GetDepth(DependencyObject obj) {
            return (int)obj.GetValue(DiagramPanel.DepthProperty);
        }

        internal static void SetDepth(DependencyObject obj, int value) {
            obj.SetValue(DiagramPanel.DepthProperty, value);
        }

        internal static Size GetBranchSize(DependencyObject obj) {
            return (Size)obj.GetValue(DiagramPanel.BranchSizeProperty);
        }

        internal static void SetBranchSize(DependencyObject obj, Size value) {
            obj.SetValue(DiagramPanel.BranchSizeProperty, value);
        }

        /// <summary>
        /// Draws the geometry that RouteConnectors stored on the stroked connectors of each
        /// DiagramItem child. Connectors without a stroke or a geometry are skipped.
        /// </summary>
        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);
            foreach (var item in this.Children) {
                var rootItem = item as DiagramItem;
                if (rootItem == null || rootItem.Connectors == null) continue;

                foreach (var connector in rootItem.Connectors.ToArray()) {
                    foreach (var c in rootItem.Connectors) {
                        if (c.Stroke == null) continue;

                        if (c.geometry == null) continue;
                        dc.DrawGeometry(null, c.Stroke, c.geometry);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after arranging, so TranslatePoint reflects the final positions. Connectors without
        /// a stroke, or whose target cannot be resolved to an element, get no new geometry.
        /// </summary>
        void RouteConnectors() {
            var rects = new List<Rect>(this.Children.Count);
            foreach (var item in this.Children) {
                var element = item as FrameworkElement;
                if (element == null) continue;
                var slot = LayoutInformation.GetLayoutSlot(element);
                rects.Add(slot);
            }

            foreach (var item in this.Children) {
                var rootItem = item as DiagramItem;
                if (rootItem == null || rootItem.Connectors == null) continue;

                foreach (var c in rootItem.Connectors.ToArray()) {
                    if (c.Stroke == null) continue;
                    var target = GetTargetElement(c.TargetItem);
                    if (target == null) continue;

                    c.geometry = RouteConnector(c, rootItem, target, rects.ToArray());
                }
            }
        }

        /// <summary>
        /// Builds an open polyline in panel coordinates from the bottom center of the source to the
        /// top center of the target. It goes down from the source by the source's top margin, then
        /// diagonally to a point above the target by the target's bottom margin, then straight down
        /// onto the target. Example: a source bottom at (50,30) with Top margin 5 and a target top
        /// at (120,80) with Bottom margin 6 give the points (50,30), (50,35), (120,74) and
        /// (120,80).
        /// </summary>
        Geometry RouteConnector(Connector connector, DiagramItem sourceElement, FrameworkElement targetElement, Rect[] rects) {

            var sourcePoint = sourceElement.Margin;
            var sourceSize = sourceElement.TranslatePoint(new Point(sourceElement.RenderSize.Width / 2, sourceElement.RenderSize.Height), this);
            var targetPoint = targetElement.Margin;
            var targetSize = targetElement.TranslatePoint(new Point(targetElement.RenderSize.Width / 2, 0), this);

            var segs = new PathSegment[] {
                new LineSegment(new Point(sourceSize.X, sourceSize.Y + sourcePoint.Top), true),
                new LineSegment(new Point(targetSize.X, targetSize.Y - targetPoint.Bottom), true),
                new LineSegment(new Point(targetSize.X, targetSize.Y), true),
            };

            var curve = new PathFigure(sourceSize, segs, false);

            var geometry = new PathGeometry(new[] { curve });

            return geometry;
        }

        static Point[] DetermineRoute(Point startPoint, Point endPoint, int depth, IList<Rect> rects, out double length) {
            foreach (var rect in rects) {
                var p1 = default(Point);
                var p2 = default(Point);
                var intersects = Intersects(startPoint, endPoint, rect, ref p1, ref p2);
                if (intersects) {
                    double l1;
                    var a1 = DetermineRoute(startPoint, p1, endPoint, depth + 1, rects, out l1);
                    double l2;
                    var a2 = DetermineRoute(startPoint, p2, endPoint, depth + 1, rects, out l2);
                    if (l1 < l2) {
                        length = l1;
                        return a1;
                    }
                    else {
                        length = l2;
                        return a2;
                    }
                }
            }
            var dx = endPoint.X - startPoint.X;
            var dy = endPoint.Y - startPoint.Y;
            length = Math.Sqrt(dx * dx + dy * dy);
            return new Point[] { startPoint, endPoint };
        }

        static Point[] DetermineRoute(Point startPoint, Point wayPoint, Point endPoint, int depth, IList<Rect> rects, out double length) {
            var l1 = default(double);
            var a1 = DetermineRoute(startPoint, wayPoint, 0, rects, out l1);
            var l2 = default(double);
            var a2 = DetermineRoute(wayPoint, endPoint, 0, rects, out l2);
            length = l1 + l2;
            return a1.Concat(a2).ToArray();
        }

        static bool Intersects(Point p1, Point p2, Rect rect, ref Point altPoint1, ref Point altPoint2) {
            var a = p2.Y - p1.Y;
            var b = p2.X - p1.X;
            var c = a * p1.X + b * p1.Y;

            var points = new[] {
                    rect.TopLeft,
                    rect.TopRight,
                    rect.BottomLeft,
                    rect.BottomRight,
                };

            var rads = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
            var dx = p2.X - p1.X;
            var dy = p2.Y - p1.Y;
            var length = Math.Sqrt(dx * dx + dy * dy);

            var minPoint = p2;
            var maxPoint = p2;
            var minRads = rads;
            var maxRads = rads;
            foreach (var point in points) {
                var rads2 = Math.Atan2(point.Y - p1.Y, point.X - p1.X);
                while (rads2 < 0) rads2 += Math.PI;
                if (rads2 < minRads) {
                    minRads = rads2;
                    minPoint = point;
                }
                if (rads2 > maxRads) {
                    maxRads = rads2;
                    maxPoint = point;
                }
            }

            var intersects = rads < maxRads && rads > minRads;
            if (intersects) {
                altPoint1 = minPoint;
                altPoint2 = maxPoint;
            }
            return intersects;
        }
    }
}
