/*
 * Tree view item with an in-place edit mode that its template shows through IsEditing and an
 * editor element named by EditorPartName. Clicking an item that was already selected starts a
 * worker thread that enters edit mode after half a second, unless a double-click arrives first. A
 * double-click on a selected item raises ItemActivated instead. When EditOnSelection is true, edit
 * mode starts as soon as the item is selected. Edit mode ends through EndEditCommand or when the
 * editor loses keyboard focus.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
namespace Melravik.Controls
{
    public class EnhancedTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Looked up by name in the control template in OnApplyTemplate.
        /// </summary>
        public static readonly string EditorPartName;
        public static readonly DependencyProperty EditTemplateProperty;
        public static readonly DependencyProperty TextProperty;
        /// <summary>
        /// Changed only through the EditorPart setter, so the LostKeyboardFocus handler stays
        /// attached to the current editor alone.
        /// </summary>
        private IInputElement _editorPart;
        public static readonly DependencyProperty IsEditingProperty;
        public static readonly DependencyProperty EditOnSelectionProperty;
        public static ICommand EndEditCommand { get; private set; }
        public static ICommand CancelEditCommand { get; private set; }

            #region Construction

        static EnhancedTreeViewItem()
        {
            EditorPartName = "PART_Editor";
            EditTemplateProperty = DependencyProperty.Register("EditTemplate", typeof(DataTemplate), typeof(EnhancedTreeViewItem), (PropertyMetadata)(new UIPropertyMetadata((PropertyChangedCallback)null)));
            // Binds two-way by default, so text typed into an editor bound to Text flows back to
            // the bound source.
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EnhancedTreeViewItem), (PropertyMetadata)(new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)));
            IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(bool), typeof(EnhancedTreeViewItem), (PropertyMetadata)(new UIPropertyMetadata((object)false)));
            EditOnSelectionProperty = DependencyProperty.Register("EditOnSelection", typeof(bool), typeof(EnhancedTreeViewItem), (PropertyMetadata)(new UIPropertyMetadata((object)false)));
            // Routed commands bound per instance in the constructor, so an element inside the
            // item's visual tree can raise them and they route up to this item.
            EndEditCommand = (ICommand)new RoutedCommand();
            CancelEditCommand = (ICommand)new RoutedCommand();
        }
        public EnhancedTreeViewItem()

        {
            // Starts unsignaled. A double-click sets it to cancel a pending edit, and a
            // single-click press resets it so the next edit can proceed.
            this.CancelPendingEditEvent = new ManualResetEvent(false);
            this.CommandBindings.Add(
            new CommandBinding(EndEditCommand, 
            new ExecutedRoutedEventHandler(this.EndEditCommand_Executed)));
            this.CommandBindings.Add(
            new CommandBinding(CancelEditCommand, 
            new ExecutedRoutedEventHandler(this.CancelEditCommand_Executed)));
        }

            #endregion

            #region Protected Methods

        /// <summary> 
        ///     Creates the container for a child item. The child container gets the same binding 
        ///     for the Text property as this item, if there is one. 
        /// </summary> 
        protected override DependencyObject GetContainerForItemOverride()
        {
            EnhancedTreeViewItem childContainerForItemOverride = new EnhancedTreeViewItem();
            // Returns null when Text has no binding, and the child is then left unbound.
            BindingBase bindingBase = BindingOperations.GetBindingBase((DependencyObject)this, EnhancedTreeViewItem.TextProperty);
            if (bindingBase != null)
                childContainerForItemOverride.SetBinding(EnhancedTreeViewItem.TextProperty, bindingBase);
            return (DependencyObject)childContainerForItemOverride;
        }

        #endregion

        #region commands

        private void EndEditCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.IsEditing = false;
        }

        private void CancelEditCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        #endregion

        #region Dependency Property

        #region EditTemplate
        /// <summary> 
        /// The template used while the item is being edited. 
        /// </summary> 
        public DataTemplate EditTemplate
        {
            get
            {
                return (DataTemplate)GetValue(EditTemplateProperty);
            }
            set
            {
                SetValue(EditTemplateProperty, value);
            }
        }

        #endregion

        #region TextProperty

        /// <summary> 
        ///     The text of the item. 
        ///     This property binds two-way by default. 
        /// </summary> 
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }


        #endregion

        #region EditorPart

        protected IInputElement EditorPart
        {
            get { return _editorPart; }
            // Detaches from the old editor before attaching to the new one, so a replaced template
            // does not leave a handler on a discarded element.
            set
            {
                if (_editorPart != null)
                {
                    _editorPart.LostKeyboardFocus -= EditorPart_LostKeyboardFocus;
                }

                _editorPart = value;

                if (_editorPart != null)
                {
                    _editorPart.LostKeyboardFocus += EditorPart_LostKeyboardFocus;
                }
            }
        }

        #endregion

        /// <summary>
        /// Leaving the editor commits the edit in the same way as EndEditCommand.
        /// </summary>
        private void EditorPart_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.IsEditing = false;
        }

        #region Object Overrides

        /// <summary> 
        /// Looks up the editor part in the applied template. 
        /// </summary> 
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-cast yields null when the part is missing or is not an input element, and the
            // setter then only detaches from the previous editor.
            System.Windows.IInputElement part = this.Template.FindName(EnhancedTreeViewItem.EditorPartName, this) as System.Windows.IInputElement;
            this.EditorPart = part;
        }

        #endregion

        #endregion

        #region Edit Mode support

            #region Property

        /// <summary>
        /// The focus call is skipped when no editor part exists, so edit mode can begin without
        /// focus, and then no LostKeyboardFocus ends it.
        /// </summary>
        private void EnterEditMode()
        {
            this.IsEditing = true;

            if (this.EditorPart != null)
            {
                this.EditorPart.Focus();
            }
        }

        public bool IsEditing
        {
            get
            {
                return (bool)GetValue(IsEditingProperty);
            }
            set
            {
                SetValue(IsEditingProperty, value);
            }
        }

        #endregion

        #region Pending Edit

        private ManualResetEvent CancelPendingEditEvent { get; set; }

        /// <summary> 
        /// Waits a short delay before entering edit mode. 
        /// </summary> 
        private void EditWaitProc()
        {
            // Runs on a worker thread started from OnMouseLeftButtonUp.
            TimeSpan timeout = TimeSpan.FromSeconds(0.500); // half a second

            // Wait for half a second or until CancelPendingEdit is signaled, 
            // then enter edit mode on the UI thread. 
            bool signaled = this.CancelPendingEditEvent.WaitOne(timeout);

            // Dispatcher.Invoke marshals EnterEditMode to the UI thread, because dependency
            // properties and focus cannot be touched from the worker thread.
            if (!signaled)
                this.Dispatcher.Invoke(new Action(this.EnterEditMode));

        }

        #endregion

        #region EditOnSelection

        /// <summary>
        /// Captured on mouse-down before the base handler can select the item, so the click that
        /// first selects an item reads false and does not start an edit.
        /// </summary>
        public bool IsSelectedBeforeClick { get; private set; }

        public bool EditOnSelection
        {
            get
            {
                return (bool)GetValue(EditOnSelectionProperty);
            }
            set
            {
                SetValue(EditOnSelectionProperty, value);
            }
        }


        #endregion

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            IsSelectedBeforeClick = IsSelected;
            // Only the first press of a sequence resets the event. A second press with ClickCount
            // 2 leaves a double-click's Set in place, so the thread started by that second release
            // returns at once without editing.
            if (e.ClickCount == 1) this.CancelPendingEditEvent.Reset();
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // For example, a first click on an unselected item gives false && true, so no edit
            // starts, and a later click on the same item gives true && true, which starts the
            // timer.
            if (IsSelectedBeforeClick && IsSelected)
            {
                new Thread(new ThreadStart(EditWaitProc)).Start();
            }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);

            if (EditOnSelection)
            {
                EnterEditMode();
            }
        }

            #endregion

        #region handle item activate

        public event EventHandler ItemActivated;

        /// <summary>
        /// Instance subscribers are notified first, then EnhancedTreeView is notified.
        /// </summary>
        protected virtual void OnItemActivated()
        {
            if (ItemActivated != null) ItemActivated(this, EventArgs.Empty);
            EnhancedTreeView.OnItemActivated(this);
        }
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Cancels an edit that the first click of this double-click may have scheduled.
            this.CancelPendingEditEvent.Set();

            if (IsSelected) OnItemActivated();
        }

        #endregion
    }

}
