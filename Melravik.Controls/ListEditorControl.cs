/*
 * An items control that reorders its items by drag and drop and accepts items dropped from other
 * editors or from data objects that carry an object or a type. The ItemsSource is wrapped in a
 * ReflectedListWrapper, and drops add, insert, move and remove items through it. A drag starts in
 * ListEditorItem, which reports its container through OnItemDragStart, runs DoDragDrop, and
 * reports the result through OnItemDragEnd. During a drag, an InsertAdorner marks the container
 * under the pointer, the template placeholder, or the control itself. DragLeave is deferred so
 * that leave and enter pairs between child elements do not remove the marker.
 */
namespace Melravik.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Threading = System.Windows.Threading;

    /// <summary>
    /// Control that enables drag and drop reordering and inserting of items.
    /// </summary>
    [TemplatePart(Name = ListEditorControl.NewItemPlaceholderPart)]
    public class ListEditorControl : ItemsControl
    {
        /// <summary>
        /// Optional template part that serves as the drop-target marker when the pointer is over no
        /// item.
        /// </summary>
        public const string NewItemPlaceholderPart = "PART_NewItemPlaceholder";

        private UIElement _newItemPlaceholder;
        /// <summary>
        /// Wraps the current ItemsSource. It is null when no source is set, and drag-over and drop
        /// then refuse the data.
        /// </summary>
        private ReflectedListWrapper _list;

        /// <summary>
        /// Identifies the IsEmpty dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsEmptyPropertyKey =
            DependencyProperty.RegisterReadOnly("IsEmpty", typeof(bool), typeof(ListEditorControl), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the IsEmpty dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEmptyProperty = IsEmptyPropertyKey.DependencyProperty;

        /// <summary>
        /// Initializes the <see cref="ListEditorControl"/> class.
        /// </summary>
        static ListEditorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ListEditorControl),
                new FrameworkPropertyMetadata(typeof(ListEditorControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Stays null when the template has no such part, and OnDragOver then falls back to the
            // control itself.
            _newItemPlaceholder = this.Template.FindName(NewItemPlaceholderPart, this)
                as UIElement;
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (newValue != null)
            {
                // The wrapper is rebuilt on every source change so that edits go to the current
                // collection.
                _list = new ReflectedListWrapper(newValue);
            }
            else
            {
                _list = null;
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }

        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            private set { SetValue(IsEmptyPropertyKey, value); }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Kept in step with every item change so that templates can bind to IsEmpty.
            this.IsEmpty = (this.Items == null) || (this.Items.Count == 0);
            base.OnItemsChanged(e);
        }

        /// <summary>
        /// Creates a <see cref="ListEditorItem"/> to serve as an item container.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListEditorItem();
        }

        internal void OnItemDragStart(ListEditorItem itemContainer)
        {
            _dragItemContainer = itemContainer;
        }

        /// <summary>
        /// Called after DoDragDrop returns. A Move result removes the item from this list because
        /// another target has inserted it. A drop inside this control has already cleared
        /// _dragItemContainer in OnDrop, so a reorder is not also removed here.
        /// </summary>
        internal void OnItemDragEnd(DragDropEffects effects)
        {
            if (_dragItemContainer != null)
            {
                if (_list != null && effects == DragDropEffects.Move)
                {
                    object draggedItem = this.ItemContainerGenerator.ItemFromContainer(_dragItemContainer);
                    _list.Remove(draggedItem);
                }
                _dragItemContainer = null;
            }
        }

        /// <summary>
        /// Hit-tests at p and maps the visual that was hit to the item container holding it.
        /// Returns null when nothing is hit or the hit lies outside every item.
        /// </summary>
        private UIElement ContainerFromPoint(Point p)
        {
            HitTestResult result = VisualTreeHelper.HitTest(this, p);
            if (result != null)
            {
                DependencyObject d = result.VisualHit;

                if (d != null)
                {
                    UIElement container = ContainerFromElement(d) as UIElement;
                    return container;
                }
            }

            return null;
        }

        /// <summary>
        /// Also clears _dragOverContainer, so the next DragOver shows a fresh adorner even over the
        /// same container.
        /// </summary>
        private void ClearInsertAdorner()
        {
            if (this._adornerLayer != null && _insertAdorner != null)
            {
                _adornerLayer.Remove(_insertAdorner);
                _insertAdorner = null;
                this._dragOverContainer = null;
            }
        }

        /// <summary>
        /// Replaces any existing adorner. It does nothing until OnDragEnter has found an adorner
        /// layer.
        /// </summary>
        private void ShowInsertAdorner(UIElement targetContainer)
        {
            if (this._adornerLayer != null)
            {
                if (_insertAdorner != null)
                    ClearInsertAdorner();

                this._dragOverContainer = targetContainer;

                if (targetContainer == null)
                    targetContainer = this;

                InsertAdorner adorner = new InsertAdorner(targetContainer);

                this._adornerLayer.Add(adorner);

                this._insertAdorner = adorner;
            }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // A DragEnter that follows a deferred DragLeave cancels that leave, keeping the
            // adorner, and skips the base handler.
            if (_isDragLeaveDeferred)
            {
                _isDragLeaveDeferred = false;
            }
            else
            {
                _adornerLayer = AdornerLayer.GetAdornerLayer(this);
                base.OnDragEnter(e);
            }
            e.Handled = true;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // The marker is shown only when the list accepts inserts and the data fits its item
            // type; otherwise the drop is refused.
            if (_list != null && _list.CanInsert && CanInsertData(e.Data))
            {
                Point p = e.GetPosition(this);

                UIElement targetContainer =
                    ContainerFromPoint(p) ?? _newItemPlaceholder ?? this;

                // The adorner is rebuilt only when the target changes, not on every pointer move.
                if (targetContainer != _dragOverContainer)
                {
                    ShowInsertAdorner(targetContainer);
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
            base.OnDragOver(e);
        }

        /// <summary>
        /// Checks the data formats in order: a ListEditorItem container, then a dragged object,
        /// then a type. A container being dragged out of this control is accepted at once. A
        /// container from another control is accepted when its item's type is assignable to this
        /// list's item type. Example: a list whose item type is object accepts any instance.
        /// </summary>
        protected virtual bool CanInsertData(IDataObject dataObject)
        {
            if (dataObject == null) return false;

            var item = (ListEditorItem)dataObject.GetData(ListEditorItem.ListItemDataFormat);
            if (item != null)
            {
                if (item == _dragItemContainer) return true;

                ItemsControl source = ItemsControl.ItemsControlFromItemContainer(item);
                object o = source.ItemContainerGenerator.ItemFromContainer(item);
                if (o != null)
                {
                    Type oType = o.GetType();
                    return this._list.ItemType.IsAssignableFrom(oType);
                }
            }

            if (_list != null)
            {
                Type itemType = null;

                // An object entry takes precedence over a type entry, and a null object yields no
                // type, so the data is refused.
                if (dataObject.GetDataPresent(ListEditorItem.ObjectFormat))
                {
                    var draggedObject = dataObject.GetData(ListEditorItem.ObjectFormat);
                    if (draggedObject != null)
                    {
                        itemType = draggedObject.GetType();
                    }
                }
                else
                {
                    itemType = (Type)dataObject.GetData(ListEditorItem.TypeDataFormat);
                }

                if (itemType != null)
                {
                    return this._list.ItemType.IsAssignableFrom(itemType);

                }

            }

            return false;
        }

        /// <summary>
        /// Gets the item to insert: the data item behind a dragged container, the dragged object
        /// itself, or a new instance of a dragged type made through its parameterless constructor,
        /// which may be non-public. Returns null when none of these is present, and OnDrop then
        /// inserts nothing.
        /// </summary>
        protected virtual object GetItemFromData(IDataObject dataObject)
        {
            var itemContainer = (ListEditorItem) dataObject.GetData(ListEditorItem.ListItemDataFormat);
            if (itemContainer != null)
            {
                ItemsControl source = ItemsControl.ItemsControlFromItemContainer(itemContainer);
                var data = source.ItemContainerGenerator.ItemFromContainer(itemContainer);
                return data;
            }
            else if (dataObject.GetDataPresent(ListEditorItem.ObjectFormat))
            {
                var data = dataObject.GetData(ListEditorItem.ObjectFormat);
                return data;
            }
            else
            {
                var type = (Type)dataObject.GetData(ListEditorItem.TypeDataFormat);
                if (type != null)
                {
                    var data = Activator.CreateInstance(type, true);
                    return data;
                }
            }
            return null;
        }

        private void OnDragLeaveDeferred()
        {
            if (this._isDragLeaveDeferred)
            {
                this.ClearInsertAdorner();
                _isDragLeaveDeferred = false;
            }
            else
            {
                // Ignore spurious DragLeave. There are usually enter/leave combinations.
            }
        }

        /// <summary>
        /// The leave is only marked here and handled later at Input priority, because moving
        /// between child elements raises a leave followed by an enter. If OnDragEnter runs first,
        /// it clears the flag and the adorner stays.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            _isDragLeaveDeferred = true;
            this.Dispatcher.BeginInvoke(
                new Action(OnDragLeaveDeferred),
                Threading.DispatcherPriority.Input);

            e.Handled = true;
            base.OnDragLeave(e);
        }

        /// <summary>
        /// Returns the index of the container under p, or Items.Count when no container is hit, so
        /// the drop goes at the end. IndexFromContainer gives -1 for an element that is not one of
        /// this control's containers.
        /// </summary>
        private int IndexFromPoint(Point p)
        {
            UIElement containerHit = ContainerFromPoint(p);
            int itemIndex = (containerHit != null) ? this.ItemContainerGenerator.IndexFromContainer(containerHit) : this.Items.Count;
            return itemIndex;
        }

        /// <summary>
        /// Drop handler.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnDrop(DragEventArgs e)
        {
            if (_list != null && _list.CanInsert)
            {
                Point p = e.GetPosition(this);
                int insertionIndex = IndexFromPoint(p);

                if (_dragItemContainer != null)
                {
                    int draggedItemIndex = this.ItemContainerGenerator.IndexFromContainer(_dragItemContainer);

                    // When the target lies after the dragged item, the dragged item's own slot
                    // comes before it, so the index drops by one. Example: with five items,
                    // dragging index 1 below the last item gives 5, then 4. Dropping the item on
                    // its own container gives 1, and nothing moves.
                    if (insertionIndex > draggedItemIndex)
                    {
                        insertionIndex--;
                    }

                    if (insertionIndex != draggedItemIndex)
                        _list.Move(draggedItemIndex, insertionIndex);

                    _dragItemContainer = null;
                }
                else
                {
                    object data = GetItemFromData(e.Data);
                    if (data != null)
                    {
                        // An index of -1 from IndexFromContainer appends the item instead of
                        // inserting it.
                        if (insertionIndex == -1)
                            _list.Add(data);
                        else
                            _list.InsertAt(insertionIndex, data);
                    }
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
            // The marker is cleared whether or not the drop was accepted.
            ClearInsertAdorner();
            base.OnDrop(e);
        }

        #region
        /// <summary>
        /// The container being dragged out of this control, set by OnItemDragStart and cleared by
        /// OnDrop or OnItemDragEnd. A non-null value means a drop here is a reorder.
        /// </summary>
        private ListEditorItem _dragItemContainer;

        private AdornerLayer _adornerLayer;

        private InsertAdorner _insertAdorner;

        /// <summary>
        /// The target of the current adorner, compared in OnDragOver so the adorner is not rebuilt
        /// needlessly.
        /// </summary>
        private DependencyObject _dragOverContainer;

        /// <summary>
        /// Set by OnDragLeave and cleared by OnDragEnter or by the deferred handler.
        /// </summary>
        private bool _isDragLeaveDeferred;
        #endregion
    }
}
