/*
 * Draws watermark content over a UI element as an adorner whose only visual and logical child is a
 * ContentPresenter. The presenter shows the element's WatermarkService.WatermarkContent through
 * its template. The presenter's Visibility, mirrored in ComputedVisibility, is recomputed whenever
 * keyboard focus within the element changes and, when the element is a TextBox, whenever its text
 * changes. Layout measures and arranges the presenter at the adorned element's rendered size.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melravik.Controls
{
    public class WatermarkAdorner : Adorner
    {
        ContentPresenter _presenter;
        TextBox _adornedTextBox;

        /// <summary>
        /// Shares ContentPresenter's template property; the constructor binds the presenter's own
        /// template to this adorner's value, so setting ContentTemplate here changes the
        /// watermark's template.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty =
            ContentPresenter.ContentTemplateProperty.AddOwner(typeof(WatermarkAdorner));
        /// <summary>
        /// Registered read-only with a private key, so only UpdateComputedVisibility can change it;
        /// it reads Hidden until that method first runs.
        /// </summary>
        private static readonly DependencyPropertyKey ComputedVisibilityPropertyKey =
            DependencyProperty.RegisterReadOnly("ComputedVisibility", typeof(Visibility), typeof(WatermarkAdorner),
            new UIPropertyMetadata(Visibility.Hidden));
        public static readonly DependencyProperty ComputedVisibilityProperty =
            ComputedVisibilityPropertyKey.DependencyProperty;

        static WatermarkAdorner()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkAdorner),
                new FrameworkPropertyMetadata(typeof(WatermarkAdorner)));
            // Hit testing is off by default, so mouse input passes through the watermark to the
            // element underneath.
            UIElement.IsHitTestVisibleProperty.OverrideMetadata(typeof(WatermarkAdorner),
                new FrameworkPropertyMetadata(false));
        }
        /// <summary>
        /// Create a new instance of WatermarkAdorner using the specified element to bind to.
        /// </summary>
        internal WatermarkAdorner (UIElement adornedElement)
            : base(adornedElement)
	    {
            _presenter = new ContentPresenter();
            _presenter.SetBinding(ContentPresenter.ContentProperty, new Binding
            {
                Source = adornedElement,
                Path = new PropertyPath(WatermarkService.WatermarkContentProperty)
            });
            _presenter.SetBinding(WatermarkAdorner.ContentTemplateProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(WatermarkAdorner.ContentTemplateProperty)
            });

            // Adding the presenter as both a logical and a visual child, together with
            // VisualChildrenCount and GetVisualChild, lets it render and take part in layout and
            // in inherited property and resource lookup.
            this.AddLogicalChild(_presenter);
            this.AddVisualChild(_presenter);

            adornedElement.IsKeyboardFocusWithinChanged += this.AdornedElement_IsKeyboardFocusWithinChanged;

            // The property setter subscribes to the text box's TextChanged event; for other
            // elements the property stays null and only focus changes update visibility.
            this.AdornedTextBox = adornedElement as TextBox;
        }

        void AdornedElement_LayoutUpdated(object sender, EventArgs e)
        {
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }
        void AdornedElement_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateComputedVisibility();
        }
        private TextBox AdornedTextBox
        {
            get
            {
                return _adornedTextBox;
            }
            set
            {
                // Returning early for the same instance keeps the handler from being attached
                // twice.
                if (_adornedTextBox == value) return;

                if (_adornedTextBox != null)
                {
                    _adornedTextBox.TextChanged -= this.AdornedTextBox_TextChanged;
                }

                _adornedTextBox = value;

                if (value != null)
                {
                    value.TextChanged += this.AdornedTextBox_TextChanged;
                }
            }
        }
        void AdornedTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateComputedVisibility();
        }
        protected override Size MeasureOverride(Size constraint)
        {
            // The adorner always takes the adorned element's rendered size, whatever constraint it
            // is given.
            Size size = this.AdornedElement.RenderSize;

            _presenter.Measure(size);

            return size;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            Rect slot = LayoutInformation.GetLayoutSlot((FrameworkElement)this.AdornedElement);
            // The presenter fills the whole arranged area, starting at the top-left corner.
            _presenter.Arrange(new Rect(new Point(), finalSize));

            // Return the final area occupied by this Adorner
            return _presenter.RenderSize;
        }
        protected override Int32 VisualChildrenCount
        {
            get { return 1; }
        }
        protected override Visual GetVisualChild(Int32 index)
        {
            // The index is not checked, because VisualChildrenCount is always 1.
            return _presenter;
        }
        /// <summary>
        /// Gets or sets a DataTemplate that determines the visual structure
        /// of the watermark.
        /// </summary>
        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }
        /// <summary>
        /// Gets whether or not the watermark is visible. In some cases WatermarkContent may be specified, but the watermark
        /// will not be visible for other reasons. This property is read-only as the visibility of an Adorner is handled by its
        /// AdornerLayer, however the WatermarkContent and WatermarkTemplate in a standard TextBox should have noticable impact
        /// on the visibility of an Adorner.
        /// </summary>
        public Visibility ComputedVisibility
        {
            get { return (Visibility)GetValue(ComputedVisibilityProperty); }
            private set { SetValue(ComputedVisibilityPropertyKey, value); }
        }
        private void UpdateComputedVisibility()
        {
            // The watermark is visible only when the element lacks keyboard focus and either is
            // not a TextBox or has empty text; for example, an unfocused TextBox with Text ""
            // shows it, while typing "a" or focusing the box hides it.
            Visibility visibility = 
                !this.AdornedElement.IsKeyboardFocused && (this.AdornedTextBox == null ||
                String.IsNullOrEmpty(this.AdornedTextBox.Text))
                    ? Visibility.Visible
                    : Visibility.Hidden;
            this.ComputedVisibility = visibility;
            _presenter.Visibility = visibility;
        }
    }
}
