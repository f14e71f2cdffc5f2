/*
 * Headered content container for a diagram node. It exposes Resizable and a Connectors list, and
 * it selects itself in its owning Selector when keyboard focus moves into it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    public class DiagramItem : HeaderedContentControl
    {
        internal Size SubbranchSize { get; set; }

        static DiagramItem()
        {
            // Resizable reuses LayoutHandle.ResizableProperty through AddOwner, with a default of
            // true for DiagramItem.
            ResizableProperty = LayoutHandle.ResizableProperty.AddOwner(typeof(DiagramItem), new UIPropertyMetadata(true));

            ConnectorsProperty = DependencyProperty.Register("Connectors", typeof(IEnumerable<Connector>), typeof(DiagramItem), new UIPropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagramItem), new FrameworkPropertyMetadata(typeof(DiagramItem)));
            // The item is not focusable itself, so focus lands on elements inside its template or
            // content, which still raises the focus-within change below.
            UIElement.FocusableProperty.OverrideMetadata(typeof(DiagramItem), new FrameworkPropertyMetadata(false));
        }

        public bool Resizable
        {
            get { return (bool)GetValue(ResizableProperty); }
            set { SetValue(ResizableProperty, value); }
        }

        /// <summary>
        /// Only gaining focus-within changes the selection; losing it leaves the selection alone,
        /// and an item outside a Selector does nothing. ItemFromContainer maps this container back
        /// to its data item.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            var selector = ItemsControl.ItemsControlFromItemContainer(this) as System.Windows.Controls.Primitives.Selector;
            if(selector != null && (bool)e.NewValue)
                selector.SelectedItem = selector.ItemContainerGenerator.ItemFromContainer(this);
        }

        public static readonly DependencyProperty ResizableProperty;
        public static readonly DependencyProperty ConnectorsProperty;

        #region Connectors
        public IEnumerable<Connector> Connectors
        {
            get { return (IEnumerable<Connector>)GetValue(ConnectorsProperty); }
            set { SetValue(ConnectorsProperty, value); }
        }
        #endregion
    }
}
