/*
 * Lets the user drag to resize the DockRegion whose template contains this control. A press
 * records the pointer position and captures the mouse. Moving with the left button held resizes
 * the region by the offset from that point, and releasing ends the capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melravik.Controls {
    public class DockSplitter : Control {
        static DockSplitter() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DockSplitter), new FrameworkPropertyMetadata(typeof(DockSplitter)));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            _mouseDownPoint = e.GetPosition(this);
            // Capture keeps move and release events coming here while the pointer leaves the thin
            // splitter during a drag.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed) {
                var region = this.TemplatedParent as DockRegion;
                if (region != null) {
                    var pt = e.GetPosition(this);
                    // For Top and Left, moving the pointer toward the center grows the region; for
                    // Bottom and Right the offset is subtracted instead. For example, a Top region
                    // 100 high, pressed at Y=2 and moved to Y=12, becomes 110. No region shrinks
                    // below its MinHeight or MinWidth.
                    switch (region.Dock) {
                        case System.Windows.Controls.Dock.Bottom:
                            region.Height = Math.Max(region.MinHeight, region.ActualHeight - (pt.Y - _mouseDownPoint.Y));
                            break;
                        case System.Windows.Controls.Dock.Left:
                            region.Width = Math.Max(region.MinWidth, region.ActualWidth + pt.X - _mouseDownPoint.X);
                            break;
                        case System.Windows.Controls.Dock.Right:
                            region.Width = Math.Max(region.MinWidth, region.ActualWidth - (pt.X - _mouseDownPoint.X));
                            break;
                        case System.Windows.Controls.Dock.Top:
                            region.Height = Math.Max(region.MinHeight, region.ActualHeight + pt.Y - _mouseDownPoint.Y);
                            break;
                    }
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            e.Handled = true;
        }

        private Point _mouseDownPoint;
    }
}
