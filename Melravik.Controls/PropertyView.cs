using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Threading;

namespace Melravik.Controls
{
    /// <summary>
    /// Shows the browsable properties of Content in the PART_PropertyListHost selector, grouped by
    /// Category.
    /// </summary>
    [TemplatePart(Name = PropertyListHostPartName, Type = typeof(Selector))]
    public class PropertyView : ContentControl
    {
        #region Construction

        static PropertyView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyView),
                                                                      new FrameworkPropertyMetadata(typeof(PropertyView)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyView"/> class.
        /// </summary>
        public PropertyView()
        {
        }

        /// <summary>
        /// Gets the property listbox managed by this control.
        /// </summary>
        /// <value> The listbox to present to the user in place of this control. </value>
        public Selector PropertyListPart
        {
            get { return _propertyListPart; }
            private set { _propertyListPart = value; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// When overridden in a derived class, is invoked whenever the content of a <see cref="T:System.Windows.Controls.ContentControl"/> changes.
        /// </summary>
        /// <param name="oldContent">Old content</param>
        /// <param name="newContent">New content</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Deferred to the dispatcher, so the list is rebuilt after the content change
            // completes. If the template is not applied yet, OnApplyTemplate syncs again.
            Dispatcher.BeginInvoke(new ThreadStart(SyncPropertyList));
        }

        #endregion

        #region Object Overrides

        private void SyncPropertyList()
        {
            var host = Content;

            // For null Content nothing is rebuilt and the part's items are cleared.
            if (host != null)
            {
                // TypeDescriptor includes descriptors added through custom type descriptors, not
                // only reflected properties.
                var props = TypeDescriptor.GetProperties(host);
                var list = new List<PropertyViewItem>(props.Count);

                foreach (PropertyDescriptor p in props)
                {
                    if (!p.IsBrowsable)
                    {
                        continue;
                    }

                    var i = new PropertyViewItem(host, p);
                    list.Add(i);
                }

                // Grouping is set on the list's default view. ItemsSource is then set to the same
                // list, so the ItemsControl uses that view and shows the groups. Each sync builds
                // a new list, so the group description is added only once per view.
                var view = CollectionViewSource.GetDefaultView(list);
                view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));

                // Null when the template lacks the part or it is not a Selector; the built list is
                // then not shown.
                if (PropertyListPart != null)
                {
                    PropertyListPart.ItemsSource = list;
                }
            }
            else if (PropertyListPart != null)
            {
                PropertyListPart.ItemsSource = null;
            }
        }

        /// <summary>
        /// Called whenever the control's template changes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handle the parts of the control.
            var part = Template.FindName(PropertyListHostPartName, this);
            PropertyListPart = part as Selector;

            SyncPropertyList();
        }

        #endregion

        #region Business Methods

        private Selector _propertyListPart;
        public const string PropertyListHostPartName = "PART_PropertyListHost";

        #endregion
    }
}
