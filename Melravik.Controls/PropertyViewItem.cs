using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;

namespace Melravik.Controls
{
    /// <summary>
    /// One row of a PropertyView. The header is the property's display name and the content is its
    /// value as text.
    /// </summary>
    [TemplatePart(Name = "PART_ValuePresenter", Type = typeof(PropertyValuePresenter))]
    public class PropertyViewItem : HeaderedContentControl
    {
        #region Construction

        ///<summary>
        /// Static constructor.
        ///</summary>
        static PropertyViewItem()
        {
            // Register class handlers for routed events
            SelectedEvent = Selector.SelectedEvent.AddOwner(typeof(PropertyViewItem));
            // AddOwner reuses Selector's routed events and IsSelected property, so handlers and
            // triggers written for Selector also see these items. The new metadata only adds the
            // change callback.
            UnselectedEvent = Selector.UnselectedEvent.AddOwner(typeof(PropertyViewItem));

            // Register class handlers for properties
            IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(typeof(PropertyViewItem), new FrameworkPropertyMetadata(OnIsSelectedChanged));

            // Register class handler for styling
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyViewItem), new FrameworkPropertyMetadata(typeof(PropertyViewItem)));
        }

        #endregion

        #region Events

        /// <summary>
        /// RoutedEvent for Selected event
        /// </summary>
        public static readonly RoutedEvent SelectedEvent;

        /// <summary>
        /// RoutedEvent for Unselected event
        /// </summary>
        public static readonly RoutedEvent UnselectedEvent;

        #endregion

        #region Dependency Properties

        #region IsSelected

        /// <summary>
        /// The Selected state of an item.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;

        /// <summary>
        /// Public access property for the Selected state on an item
        /// This is a dependency property
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        #endregion

        #endregion

        #region Property Changed Handlers

        #region IsSelected Changed Handler

        /// <summary>
        /// Handles the changing of the <see cref="IsSelected"/> property.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyViewItem)d).OnIsSelectedChanged(e);
        }

        /// <summary>
        /// Provides behavior for changes to the <see cref="IsSelected"/> property.
        /// </summary>
        private void OnIsSelectedChanged(DependencyPropertyChangedEventArgs e)
        {
            var isSelected = (bool)e.NewValue;

            // Inside the callback IsSelected already holds the new value.
            if (IsSelected)
            {
                OnSelected();
            }
            else
            {
                OnUnselected();
            }
        }

        #endregion

        /// <summary>
        /// Handles the setting of the <see cref="IsSelected"/> property to false.
        /// </summary>
        private void OnUnselected()
        {
            var e = new RoutedEventArgs(UnselectedEvent);
            RaiseEvent(e);
        }

        /// <summary>
        /// Handles the setting of the <see cref="IsSelected"/> property to true.
        /// </summary>
        private void OnSelected()
        {
            var e = new RoutedEventArgs(SelectedEvent);
            // The event is raised before focus moves, so handlers see selection before focus.
            RaiseEvent(e);

            // Transfer focus to the value presenter.
            if (_valuePresenter != null)
            {
                // Focus moves only when the template part is found and its Child is a
                // FrameworkElement.
                var targetElement = _valuePresenter.Child as FrameworkElement;
                if (targetElement != null)
                {
                    targetElement.Focus();
                }
            }
        }

        #endregion

        #region Object Property

        public object Object { get; private set; }

        #endregion

        #region Property Property

        public PropertyDescriptor Property { get; private set; }

        #endregion

        #region Converter Property

        public TypeConverter Converter { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyViewItem"/> class.
        /// </summary>
        public PropertyViewItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyViewItem"/> class.
        /// </summary>
        /// <param name="obj">
        /// The object that is the source of the property.
        /// </param>
        /// <param name="property">
        /// The property being displayed.
        /// </param>
        /// <remarks>
        /// <para>
        /// Using this constructor is equivalent to setting the <see cref="Object"/>
        /// and <see cref="Property"/> properties separately.
        /// </para>
        /// </remarks>
        public PropertyViewItem(object obj, PropertyDescriptor property)
        {
            Object = obj;
            Property = property;
            // The property must be non-null here. The null check in RefreshContent only covers the
            // parameterless constructor.
            Converter = property.Converter;

            RefreshContent();
        }

        /// <summary>
        /// Refreshes the content by redrawing the current value, and also modifies the editor
        /// as necessary.
        /// </summary>
        protected virtual void RefreshContent()
        {
            // The parameterless constructor leaves both null, giving an empty row.
            if ((Object == null) || (Property == null))
            {
                // Clear out any existing values.
                Header = null;
                Content = null;
                return;
            }

            Header = Property.DisplayName;

            // Get the current value and draw it.
            var val = Property.GetValue(Object);

            string text;
            if ((Converter != null) && Converter.CanConvertTo(typeof(string)))
            {
                // The converter wins over ToString whenever it can produce a string, and a null
                // value is also passed to it.
                text = (string)Converter.ConvertTo(val, typeof(string));
            }
            else if (val == null)
            {
                text = "null";
            }
            else
            {
                text = val.ToString();
            }

            // Content is a snapshot of the value when this runs. Nothing shown here refreshes it
            // when the source property changes later.
            Content = text;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Read by the PropertyGroupDescription("Category") set up in PropertyView; requires
        /// Property to be set.
        /// </summary>
        public string Category
        {
            get { return Property.Category; }
        }

        #endregion

        #region Focus Handling

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Focus drives selection: focus entering the row selects it, and focus leaving
            // deselects it. OnSelected then focusing the value element does not loop, because
            // focus is already within and IsSelected does not change.
            IsSelected = (bool)e.NewValue;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            IsSelected = true;
            // Marked handled so ancestors do not also react to this click. The base still runs
            // after it.
            e.Handled = true;
            base.OnMouseLeftButtonDown(e);
        }

        #endregion

        #region Overrides

        private PropertyValuePresenter _valuePresenter;

        public override void OnApplyTemplate()
        {
            // Looked up before the base call. It is null when the part is missing, and OnSelected
            // then skips the focus move.
            _valuePresenter = (Template.FindName("PART_ValuePresenter", this) as PropertyValuePresenter);
            base.OnApplyTemplate();
        }

        #endregion
    }
}
