namespace Melravik.Controls {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Item container that starts a drag when a DragThumb inside it raises Dragging.
    /// </summary>
    public class ListEditorItem : ContentControl {
        /// <summary>
        /// Data format holding the dragged container itself, so a receiving ListEditorControl can
        /// find its source list and item.
        /// </summary>
        public const string ListItemDataFormat = "ListEditorItem";

        /// <summary>
        /// Data format used for storing the type of items being dragged.  Used
        /// when dragging type data out of this Window.
        /// </summary>
        public const string TypeDataFormat = "ClrType";

        /// <summary>
        /// Data format used for storing instances of objects.  Used when
        /// dragging instances out of this Window.
        /// </summary>
        public const string ObjectFormat = "ClrObject";


        /// <summary>
        /// Initializes the <see cref="ListEditorItem"/> class.
        /// </summary>
        static ListEditorItem() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ListEditorItem),
                new FrameworkPropertyMetadata(typeof(ListEditorItem)));
            // Class handler catches Dragging bubbling up from any DragThumb in the item's template
            // or content.
            EventManager.RegisterClassHandler(typeof(ListEditorItem), DragThumb.DraggingEvent,
                new RoutedEventHandler(Element_Dragging));
        }

        /// <summary>
        /// Handles the Dragging event of the Element control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private static void Element_Dragging(object sender, RoutedEventArgs e) {
            ((ListEditorItem)sender).OnDragging(e);
        }

        /// <summary>
        /// Called when the element is dragging.
        /// </summary>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnDragging(RoutedEventArgs e) {
            var parentControl = ItemsControl.ItemsControlFromItemContainer(this) as ListEditorControl;
            if (parentControl != null) {
                parentControl.OnItemDragStart(this);
                IDataObject dataObject = this.CreateDataObject();
                // DoDragDrop blocks until the drop completes, so OnItemDragEnd gets the final
                // effect.
                DragDropEffects result = DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);
                parentControl.OnItemDragEnd(result);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Creates a data object to be dragged.
        /// </summary>
        private IDataObject CreateDataObject() {
            var dataObject = new DataObject();

            dataObject.SetData(ListEditorItem.ListItemDataFormat, this);
            // The DataContext is also offered so other targets can accept the bound object.
            dataObject.SetData(ListEditorItem.ObjectFormat, DataContext);
            return dataObject;
        }
    }
}
