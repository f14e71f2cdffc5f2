/*
 * Represents one document as a WPF element whose item is stored in DataContext, with its title,
 * icon, dirty flag, selection and group held as dependency properties. IsFloating and IsDocked are
 * kept as opposite values by their change callbacks, each of which also raises a plain CLR event.
 * When a FloatingWindow is assigned, the element listens to that window's Activated and Closed
 * events. Activation selects the item. Closing takes the window's content out of this element's
 * logical children and sets IsFloating back to false, which in turn sets IsDocked to true.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Markup;

namespace Melravik.Controls
{
    /// <summary>
    /// XAML content placed inside the element is assigned to DataContext, which is the same value
    /// Item reads and writes.
    /// </summary>
    [ContentProperty("DataContext")]
    public class DocumentItem : FrameworkElement
    {
        /// <summary>
        /// Bubbling routed event whose handlers receive DocumentItemDragStartEventArgs.
        /// </summary>
        public static readonly RoutedEvent DocumentItemDragStartEvent =
            EventManager.RegisterRoutedEvent("DocumentItemDragStart", RoutingStrategy.Bubble, typeof(EventHandler<DocumentItemDragStartEventArgs>), typeof(DocumentItemDragStartEventArgs));

        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(DocumentItem), new PropertyMetadata(null));

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        /// <summary>
        /// Title has no default value in its metadata, so it stays null until it is set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DocumentItem), new UIPropertyMetadata(OnTitleChanged));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        static void OnTitleChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Item is only another name for DataContext, so when it is not set locally it returns
        /// whatever DataContext the element inherits from its parent.
        /// </summary>
        public object Item
        {
            get { object c = DataContext; return c; }
            set { DataContext = value; }
        }

        public static readonly DependencyProperty IsDirtyProperty =
            DependencyProperty.Register("IsDirty", typeof(bool), typeof(DocumentItem), new UIPropertyMetadata(false));

        public bool IsDirty
        {
            get { return (bool)GetValue(IsDirtyProperty); }
            set { SetValue(IsDirtyProperty, value); }
        }

        /// <summary>
        /// Shares Selector.IsSelectedProperty through AddOwner, so setters and bindings written
        /// against that property apply here, with a default of false and this class's own change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
           Selector.IsSelectedProperty.AddOwner(typeof(DocumentItem), new FrameworkPropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The callback runs only on a real change, so setting IsSelected to true twice raises
        /// Selector.SelectedEvent once; each true/false change raises the matching Selected or
        /// Unselected routed event from this element.
        /// </summary>
        static void OnIsSelectedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DocumentItem c = (DocumentItem)target; bool n = (bool)e.NewValue;

            if (n)
                c.OnSelected();
            else
                c.OnUnselected();

        }

        void OnUnselected()
        {
            RaiseEvent(new RoutedEventArgs(Selector.UnselectedEvent, this));
        }

        void OnSelected()
        {
            RaiseEvent(new RoutedEventArgs(Selector.SelectedEvent, this));
        }

        public static readonly DependencyProperty IsSelectedWithinGroupProperty =
            DependencyProperty.Register("IsSelectedWithinGroup", typeof(bool), typeof(DocumentItem), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsSelectedWithinGroup
        {
            get { return (bool)GetValue(IsSelectedWithinGroupProperty); }
            set { SetValue(IsSelectedWithinGroupProperty, value); }
        }

        /// <summary>
        /// Group defaults to -1; each change raises GroupChanged through the overridable
        /// OnGroupChanged.
        /// </summary>
        public static readonly DependencyProperty GroupProperty =
            DependencyProperty.Register("Group", typeof(int), typeof(DocumentItem), new UIPropertyMetadata(-1, OnGroupChanged));

        public int Group
        {
            get { return (int)GetValue(GroupProperty); }
            set { SetValue(GroupProperty, value); }
        }

        static void OnGroupChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DocumentItem c = (DocumentItem)target;
            c.OnGroupChanged();
        }

        public event EventHandler GroupChanged;
        protected virtual void OnGroupChanged() { if (GroupChanged != null) GroupChanged(this, EventArgs.Empty); }

        public static readonly DependencyProperty IsFloatingProperty =
            DependencyProperty.Register("IsFloating", typeof(bool), typeof(DocumentItem), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsFloatingChanged));

        public bool IsFloating
        {
            get { return (bool)GetValue(IsFloatingProperty); }
            set { SetValue(IsFloatingProperty, value); }
        }

        /// <summary>
        /// Setting IsFloating to true sets IsDocked to false, whose handler sets IsFloating to
        /// !false = true; that equals the current value, so no further callback fires and the round
        /// trip stops. Because of this order, IsDockedChanged is raised before IsFloatingChanged.
        /// </summary>
        static void OnIsFloatingChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DocumentItem c = (DocumentItem)target; bool n = (bool)e.NewValue;

            c.IsDocked = !n;

            c.OnIsFloatingChanged();
        }

        public event EventHandler IsFloatingChanged;
        protected virtual void OnIsFloatingChanged() { if (IsFloatingChanged != null) IsFloatingChanged(this, EventArgs.Empty); }

        public static readonly DependencyProperty IsDockedProperty =
            DependencyProperty.Register("IsDocked", typeof(bool), typeof(DocumentItem), new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDockedChanged));

        public bool IsDocked
        {
            get { return (bool)GetValue(IsDockedProperty); }
            set { SetValue(IsDockedProperty, value); }
        }

        static void OnIsDockedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DocumentItem c = (DocumentItem)target;
            c.OnIsDockedChanged(e);
        }

        public event EventHandler IsDockedChanged;

        /// <summary>
        /// An override that skips the base call loses both the IsFloating update and the
        /// IsDockedChanged event.
        /// </summary>
        protected virtual void OnIsDockedChanged(DependencyPropertyChangedEventArgs e)
        {
            IsFloating = ! (bool)e.NewValue;
            if (IsDockedChanged != null) IsDockedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Bringing the floating window to the front marks this item selected, which raises
        /// Selector.SelectedEvent if the item was not already selected.
        /// </summary>
        void FloatingWindow_Activated(object sender, EventArgs e)
        {
            IsSelected = true;
        }

        /// <summary>
        /// The content is removed from this element's logical children before the window lets go of
        /// it. Clearing FloatingWindow unhooks both handlers, and setting IsFloating to false sets
        /// IsDocked back to true.
        /// </summary>
        void FloatingWindow_Closed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            RemoveLogicalChild(window.Content);
            window.Content = null;
            FloatingWindow = null;
            IsFloating = false;
        }

        FloatingWindow _floatingWindow;
        public FloatingWindow FloatingWindow {
            get { return _floatingWindow; }
            // The old window's handlers are removed before the new window is stored, so a replaced
            // window no longer changes this item; assigning null only unhooks.
            internal set
            {
                if (_floatingWindow != null)
                {
                    _floatingWindow.Closed -= FloatingWindow_Closed;
                    _floatingWindow.Activated -= FloatingWindow_Activated;
                }
                _floatingWindow = value;
                if (value != null)
                {
                    value.Closed += FloatingWindow_Closed;
                    value.Activated += FloatingWindow_Activated;
                }
            }
        }
    }
}
