/*
 * Provides a single-selection tab strip that shows the selected item's content through a
 * ContentPresenter, built once for each item container and cached on it in the VisualTree attached
 * property. The presenter shows the container's DataContext and takes its template, template
 * selector and string format from this control when it is created. The selection is kept non-empty
 * where possible: when it is cleared, or when items change in the derived group, the first item
 * with a realized container is selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Melravik.Controls
{
    /// <summary>
    /// A Selector defines a tab strip that allows for document tabs that correspond to the Item
    /// property of the specified tab. A content host displays the content. Another selector
    /// then selects the content into that host.
    /// </summary>
    public class TabbedDocumentBase : MultiSelector
    {
        /// <summary>
        /// These reuse ContentControl's content properties under this owner; they are set once here
        /// and copied onto each presenter that GetVisualTreeForItem builds.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateSelectorProperty =
            ContentControl.ContentTemplateSelectorProperty.AddOwner(typeof(TabbedDocumentBase));
        public static readonly DependencyProperty ContentTemplateProperty =
            ContentControl.ContentTemplateProperty.AddOwner(typeof(TabbedDocumentBase));
        public static readonly DependencyProperty ContentStringFormatProperty =
            ContentControl.ContentStringFormatProperty.AddOwner(typeof(TabbedDocumentBase));

        /// <summary>
        /// Attached to item containers; holds the presenter cached for that container, and stays
        /// null until GetVisualTreeForItem is first called for it.
        /// </summary>
        public static readonly DependencyProperty VisualTreeProperty =
            DependencyProperty.RegisterAttached("VisualTree", typeof(ContentPresenter), typeof(TabbedDocumentBase),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Create a Selector that can select only a single item. This may be overriden in the constructor chain
        /// if a derived type will deal with multiple selections.
        /// </summary>
        public TabbedDocumentBase ()
	    {
            // Limiting selection to one item means SelectedItem alone describes the selection,
            // which the rest of this class relies on.
            this.CanSelectMultipleItems = false;
        }


        public DataTemplateSelector ContentTemplateSelector
        {
            get { return ((DataTemplateSelector)GetValue(ContentTemplateSelectorProperty)); }
            set { SetValue(ContentTemplateSelectorProperty, value); }
        }
        public DataTemplate ContentTemplate
        {
            get { return ((DataTemplate)GetValue(ContentTemplateProperty)); }
            set { SetValue(ContentTemplateProperty, value); }
        }
        public String ContentStringFormat
        {
            get { return ((String)GetValue(ContentStringFormatProperty)); }
            set { SetValue(ContentStringFormatProperty, value); }
        }

        public static ContentPresenter GetVisualTree(DependencyObject obj)
        {
            return (ContentPresenter)obj.GetValue(VisualTreeProperty);
        }
        public static void SetVisualTree(DependencyObject obj, ContentPresenter value)
        {
            obj.SetValue(VisualTreeProperty, value);
        }

        protected ContentPresenter GetVisualTreeForItem(DependencyObject itemContainer)
        {
            if (itemContainer == null)
                throw new ArgumentNullException("itemContainer");

            // A cached presenter is reused as is, so later changes to ContentTemplate,
            // ContentTemplateSelector or ContentStringFormat do not reach containers that already
            // have one.
            ContentPresenter presenter = GetVisualTree(itemContainer);

            if (presenter != null)
                return presenter;

            DataTemplate contentTemplate = this.ContentTemplate;
            DataTemplateSelector contentTemplateSelector = this.ContentTemplateSelector;
            String contentStringFormat = this.ContentStringFormat;
            if (contentTemplate == null && contentTemplateSelector == null && contentStringFormat == null)
            {
                TabbedDocumentBase presenterHost = this;
                if (presenterHost != null)
                {
                    contentTemplate = presenterHost.ContentTemplate;
                    contentTemplateSelector = presenterHost.ContentTemplateSelector;
                    contentStringFormat = presenterHost.ContentStringFormat;
                }
            }

            presenter = new ContentPresenter();
            // Through this binding the presenter's content follows the container's DataContext and
            // changes whenever that DataContext changes.
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding
            {
                Source = itemContainer,
                Path = new PropertyPath(FrameworkElement.DataContextProperty.Name)
            });
            presenter.ContentTemplate = contentTemplate;
            presenter.ContentTemplateSelector = contentTemplateSelector;
            presenter.ContentStringFormat = contentStringFormat;
            // Caching on the container gives each container at most one presenter, and the same
            // element is returned every time its item is selected again.
            SetVisualTree(itemContainer, presenter);
            return presenter;
        }
        /// <summary>
        /// Return the first container (DocumentTab) that is realized by the ItemsControl.
        /// </summary>
        private DocumentTab FindFirstContainer()
        {
            DocumentTab firstOtherTab = null;
            // Items are scanned in order and the loop stops at the first realized container; if
            // that container is not a DocumentTab the result is null, even when later containers
            // are.
            foreach (Object item in this.Items)
            {
                Object container = this.ItemContainerGenerator.ContainerFromItem(item);
                if (container != null)
                {
                    firstOtherTab = container as DocumentTab;
                    break;
                }
            }
            return firstOtherTab;
        }

        /// <summary>
        /// Selects the first realized container if nothing is selected. Returns true if no item was selected.
        /// </summary>
        protected Boolean EnsureSelectionIfPossible()
        {
            if (this.SelectedItem == null)
            {
                DocumentTab container = this.FindFirstContainer();
                if (container != null)
                    this.SelectedItem = this.ItemContainerGenerator.ItemFromContainer(container);
                // Returns true whenever nothing was selected on entry, even if no realized
                // container was found and the selection stays empty.
                return true;
            }
            else
                return false;
        }
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Object item = this.SelectedItem;
            if (item == null)
            {
                // An emptied selection is replaced by the first realized item; setting
                // SelectedItem raises this method again, this time with a non-null item, so the
                // call does not repeat.
                this.EnsureSelectionIfPossible();
            }
        }
    }
}
