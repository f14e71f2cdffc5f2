using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melravik.Controls
{
    /// <summary>
    /// Defines a tabbed container that is populated with DocumentTab instances. Also
    /// it provides a ContentRegion that can be switched out dynamically based on the 
    /// selected DocumentTab.
    /// </summary>
    [TemplatePart(Name = ContentHostPartName, Type = typeof(FrameworkElement))] 
    public class DocumentTabGroup : TabbedDocumentBase
    {
        /// <summary>
        /// Only a ScrollViewer or a Decorator can receive content. A part of any other type is
        /// stored, but SetContent places nothing in it.
        /// </summary>
        public const string ContentHostPartName = "PART_ContentHost";

        internal int _group;

        /// <summary>
        /// Overrides the default style and focus scope metadata for DocumentTabGroup.
        /// </summary>
        static DocumentTabGroup()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentTabGroup),
                new FrameworkPropertyMetadata(typeof(DocumentTabGroup)));
            // Standard focus scope behaviors won't work, as we dynamically change the tabstop of tabs
            // in the GroupDocument. So we have to explicitly set the control to focus scope.
            FocusManager.IsFocusScopeProperty.OverrideMetadata(typeof(DocumentTabGroup), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Create a new instance of GroupDocument using the default constructor. The standard
        /// behavior is to create DocumentTab controls in the container. This behavior may be
        /// overriden by derived types.
        /// </summary>
        public DocumentTabGroup()
        {
            // Containers may not exist yet when the selection changes. Refreshing on generator
            // status changes shows content for a selection made before its tab was generated.
            this.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // These paths resolve against the tab's DataContext, which is the data item. Data
            // items are therefore expected to expose Item and IsSelectedWithinGroup, and "." makes
            // the whole item the header.
            DocumentTab tab = new DocumentTab();

            // Source the content and header from the data item.
            tab.SetBinding(
                 ContentControl.ContentProperty, "Item"
                );
            tab.SetBinding(
                HeaderedContentControl.HeaderProperty, "."
                );
            tab.SetBinding(
                DocumentTab.IsSelectedProperty, "IsSelectedWithinGroup"
                );

            return tab;
        }

        protected override Boolean IsItemItsOwnContainerOverride(Object item)
        {
            // Items that are already DocumentTab instances are used as their own containers and
            // get none of these bindings.
            return item is DocumentTab;
        }
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // after the items are generated, switch out the displayed control.
            this.UpdateContent();
        }
        #region TEMPLATE

        #region OVERRIDES
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName returns null when the template lacks the part; SetContent then has no host
            // and does nothing.
            this.ContentHostPart = this.Template.FindName(ContentHostPartName, this)
                as FrameworkElement;
        }
        #endregion

        protected FrameworkElement ContentHostPart
        {
            get { return _contentHostPart; }
            set
            {
                _contentHostPart = value;
                _contentHostScrollViewer = value as ScrollViewer;
                _contentHostDecorator = value as Decorator;
            }
        }
        private FrameworkElement _contentHostPart;
        private ScrollViewer _contentHostScrollViewer;
        private Decorator _contentHostDecorator;

        private void SetContent(UIElement content)
        {
            // ScrollViewer is a ContentControl, not a Decorator, so each host kind is handled
            // separately. Passing null clears the host.
            if (_contentHostScrollViewer != null)
                _contentHostScrollViewer.Content = content;
            else if (_contentHostDecorator != null)
                _contentHostDecorator.Child = content;
        }
        private void UpdateContent()
        {
            FrameworkElement contentElement = null;
            Object selectedItem = this.SelectedItem;
            if (selectedItem != null)
            {
                // A selected item that is itself a DependencyObject caches its presenter on
                // itself. Plain data items use their generated container instead.
                DependencyObject selectedItemWrapper = selectedItem as DependencyObject;
                if (selectedItemWrapper != null)
                {
                    contentElement = GetVisualTreeForItem(selectedItemWrapper);
                }
                else
                {
                    DocumentTab container = (DocumentTab)this.ItemContainerGenerator.ContainerFromItem(this.SelectedItem);
                    if (container != null)
                    {
                        contentElement = GetVisualTreeForItem(container);
                    }
                }
            }
            // Receives null when nothing is selected or the container is not generated yet, which
            // empties the host.
            this.SetContent(contentElement);
        }
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e); 
            // Adding the first items or removing the selected one can leave nothing selected.
            this.EnsureSelectionIfPossible();
        }
        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Object selectedItem = this.SelectedItem;
            if (selectedItem != null)
            {
                // Find the tab, and bring it into view. This insures that selecting a tab from
                // the overflow view point will bring that tab into view.
                FrameworkElement container = this.ItemContainerGenerator.ContainerFromItem(selectedItem) as FrameworkElement;
                if (container != null)
                    container.BringIntoView();
            }
            this.UpdateContent();
        }
        #endregion
    }
}
