/*
 * Content control that acts both as a drop target holding one dropped object and as a drag source
 * that moves that object elsewhere. Dropped data is read under ObjectFormat and stored as Content,
 * which binds two-way by default so the bound source receives it; IsEmpty follows Content and
 * IsDropWithin tracks whether a drag is over the control. When DraggingEvent reaches the control
 * it starts a Move drag of its Content and clears Content if the drop reports Move.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Melravik.Controls
{
    public class DropPlaceholder : ContentControl
    {
        #region Core properties

        public const string DefaultObjectFormatName = "ClrObject";

        public static readonly DependencyProperty ObjectFormatProperty =
            DependencyProperty.Register("ObjectFormat", typeof(string), typeof(DropPlaceholder), new PropertyMetadata(DefaultObjectFormatName));

        public static readonly DependencyProperty PromptTextProperty =
           DependencyProperty.Register("PromptText", typeof(string), typeof(DropPlaceholder));

        private static readonly DependencyPropertyKey IsDropWithinPropertyKey = DependencyProperty.RegisterReadOnly("IsDropWithin", typeof(bool), typeof(DropPlaceholder), new PropertyMetadata(false));
        public static readonly DependencyProperty IsDropWithinProperty = IsDropWithinPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsEmptyPropertyKey = DependencyProperty.RegisterReadOnly("IsEmpty", typeof(bool), typeof(DropPlaceholder), new PropertyMetadata(true));
        public static readonly DependencyProperty IsEmptyProperty = IsEmptyPropertyKey.DependencyProperty;

        static DropPlaceholder()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropPlaceholder), new FrameworkPropertyMetadata(typeof(DropPlaceholder)));
            // we set the BindsTwoWayByDefault flag so DropPlaceholder.Content will push changes back to the binding source
            ContentProperty.OverrideMetadata(typeof(DropPlaceholder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            // A class handler, so every DropPlaceholder reacts to DraggingEvent raised inside it
            // without subscribing per instance.
            EventManager.RegisterClassHandler(typeof(DropPlaceholder), DragThumb.DraggingEvent, new RoutedEventHandler(Element_Dragging));
        }

        public string ObjectFormat
        {
            get { return (string)GetValue(ObjectFormatProperty); }
            set { SetValue(ObjectFormatProperty, value); }
        }

        private static void Element_Dragging(object sender, RoutedEventArgs e)
        {
            ((DropPlaceholder)sender).OnDragging(e);
        }

        /// <summary>
        /// True only while DoDragDrop in OnDragging is running; OnDrop reads it to refuse drops
        /// onto the placeholder that started the drag.
        /// </summary>
        private bool isDragSource;

        private void OnDragging(RoutedEventArgs e)
        {
            object content = this.Content;
            string objectFormat = this.ObjectFormat;

            // Nothing to drag when empty or when no format is set; the event is then left
            // unhandled so it keeps routing.
            if (content != null && objectFormat != null)
            {
                IDataObject dataObject = new DataObject(objectFormat, content);
                isDragSource = true;
                // Blocks until the drop ends, so isDragSource stays true for every drag event
                // raised during the operation, including ones on this control.
                DragDropEffects result = DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);
                isDragSource = false;
                if (result == DragDropEffects.Move)
                {
                    // Move means the target kept the object, so this placeholder gives it up; with
                    // the two-way binding the source is set to null too.
                    this.Content = null;
                }

                e.Handled = true;
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // Updated here so IsEmpty follows every Content change, including ones pushed in by
            // the binding.
            this.IsEmpty = (newContent == null);
            base.OnContentChanged(oldContent, newContent);
        }

        public string PromptText
        {
            get { return (string)GetValue(PromptTextProperty); }
            set { SetValue(PromptTextProperty, value); }
        }

        #endregion

        #region Drop events

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (!e.Handled)
            {
                // A drop back onto the dragging placeholder, or one that stores nothing, reports None.
                if (isDragSource || !CompleteDrop(e.Data))
                {
                    e.Effects = DragDropEffects.None;
                }
                // Reset here as well as in OnDragLeave so the drop-over state ends once the drop
                // is processed.
                IsDropWithin = false;

                e.Handled = true;
            }
        }

        #endregion Drop stuff

        #region Drag stuff

        /// <summary>
        /// Returns true only when the data offers ObjectFormat, after storing that object as
        /// Content; false leaves Content unchanged.
        /// </summary>
        protected virtual bool CompleteDrop(IDataObject dataObject)
        {
            string objectFormat = this.ObjectFormat;

            if (objectFormat != null && dataObject.GetDataPresent(objectFormat))
            {
                this.Content = dataObject.GetData(objectFormat);
                return true;
            }

            return false;
        }

        protected virtual DragDropEffects QueryDropEffect(IDataObject dataObject)
        {
            // The rules come from the Binding, while Validate takes the live expression as its
            // context, so both are fetched.
            Binding binding = BindingOperations.GetBinding(this, ContentControl.ContentProperty);
            BindingExpressionBase bindingExpression = this.GetBindingExpression(ContentControl.ContentProperty);

            if (binding != null)
            {
                foreach (ValidationRule rule in binding.ValidationRules)
                {
                    // Each rule receives the raw IDataObject rather than the object inside it, and
                    // the first failing rule rejects the drop.
                    ValidationResult dropResult = rule.Validate(dataObject, CultureInfo.CurrentCulture, bindingExpression);
                    if (!dropResult.IsValid)
                        return DragDropEffects.None;
                }
            }

            // Returned without checking ObjectFormat, so a drag in any format shows as allowed and
            // CompleteDrop decides at drop time.
            return DragDropEffects.Copy | DragDropEffects.Move;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            if (!e.Handled)
            {
                // deal with allowed effects
                DragDropEffects dropResult = QueryDropEffect(e.Data);
                // Intersects with what the source allows: a DragSource left at Copy gives Copy,
                // and a dragging placeholder, allowing only Move, gives Move.
                dropResult &= e.AllowedEffects;
                e.Effects = dropResult;
                
                e.Handled = true;
            }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            IsDropWithin = true;
            base.OnDragEnter(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            IsDropWithin = false;
            base.OnDragLeave(e);
        }

        public bool IsDropWithin
        {
            get { return (bool)GetValue(IsDropWithinProperty); }
            private set { SetValue(IsDropWithinPropertyKey, value); }
        }

        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            private set { SetValue(IsEmptyPropertyKey, value); }
        }

        #endregion
    }
}
