/*
 * Adds in-place editing to a tree item: clicking an item that was already selected, or selecting
 * it while EditOnSelection is true, sets IsEditing and focuses the template's PART_Editor element.
 * A second slow click starts a worker thread that waits half a second on CancelPendingEditEvent. A
 * double click sets that event and the edit is skipped; otherwise editing starts on the UI thread.
 * Editing ends when EndEditCommand runs or the editor loses keyboard focus. Child containers are
 * created as the same type and receive the parent's Text binding.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
namespace Melravik
{
    public class EnhancedTreeViewItem : TreeViewItem
    {
        public const string EditorPartName = "PART_Editor";
        public static readonly DependencyProperty EditTemplateProperty;

        public static readonly DependencyProperty TextProperty;

        static EnhancedTreeViewItem()
        {
            EditTemplateProperty = DependencyProperty.Register("EditTemplate", typeof(DataTemplate), typeof(EnhancedTreeViewItem), new UIPropertyMetadata(null));
            // Two-way by default, so text written by the editor flows back to the bound source
            // without the binding naming a Mode.
            TextProperty = 
                DependencyProperty.Register( "Text", typeof(String),  typeof(EnhancedTreeViewItem),  new FrameworkPropertyMetadata(null,  FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(Boolean), typeof(EnhancedTreeViewItem),  new UIPropertyMetadata(false));
            EditOnSelectionProperty = 
                DependencyProperty.Register("EditOnSelection", typeof(Boolean), typeof(EnhancedTreeViewItem), new UIPropertyMetadata(false));
            EndEditCommand = new RoutedCommand();
            CancelEditCommand = new RoutedCommand();
        }

        public static ICommand EndEditCommand { get; private set; }
        public static ICommand CancelEditCommand { get; private set; }

        public EnhancedTreeViewItem()
        {
            // Starts unsignaled. A single-click press resets it, a double click sets it, and
            // EditWaitProc reads it to decide whether to enter edit mode.
            CancelPendingEditEvent = new System.Threading.ManualResetEvent(false);
            CommandBindings.Add(new CommandBinding(EndEditCommand, EndEditCommand_Executed));
            CommandBindings.Add(new CommandBinding(CancelEditCommand, CancelEditCommand_Executed));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            EnhancedTreeViewItem container = new EnhancedTreeViewItem();
            // Copies the parent's Text binding onto each child container, so every level resolves
            // the same binding against its own data item; when the parent has no binding, children
            // get none.
            BindingBase b = BindingOperations.GetBindingBase(this,TextProperty);
            if (b != null)
            {
                container.SetBinding(TextProperty, b);
            }
            return container;
        }

        #region CancelEditCommand
        private void EndEditCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Losing keyboard focus in the editor also just clears IsEditing, so both ways of
            // finishing an edit end the same way.
            IsEditing = false;
        }
        private void CancelEditCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion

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

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #region EditorPart
        private IInputElement _editorPart;
        protected IInputElement EditorPart
        {
            get { return _editorPart; }
            set
            {
                // Unhooks the previous editor before replacing it, so a reapplied template does
                // not leave an old element still able to end edits.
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

        #region EditorPart_LostKeyboardFocus
        private void EditorPart_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsEditing = false;
        }
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Null when the template has no PART_Editor or that element is not an IInputElement;
            // entering edit mode then still sets IsEditing but focuses nothing.
            EditorPart =
                Template.FindName(EditorPartName, this) as IInputElement;
        }

        #region EnterEditMode
        private void EnterEditMode()
        {
            IsEditing = true;
            if (EditorPart != null)
            {
                EditorPart.Focus();
            }
        }
        #endregion

        #region IsEditingProperty
        public static readonly DependencyProperty IsEditingProperty;
        public Boolean IsEditing
        {
            get { return (Boolean)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }
        #endregion

        #region EditWaitProc
        private System.Threading.ManualResetEvent CancelPendingEditEvent { get; set; }
        private void EditWaitProc()
        {
            TimeSpan timeout = TimeSpan.FromSeconds(0.5);
            // True means the event was set within 0.5 s, which a double click does; false is a
            // timeout, the only case where the edit goes ahead.
            Boolean cancel = CancelPendingEditEvent.WaitOne(timeout);
            if (!cancel)
                Dispatcher.Invoke(new Action(EnterEditMode));
        }
        #endregion
        public Boolean IsSelectedBeforeClick { get; private set; }

        #region EditOnSelectionProperty

        public static readonly DependencyProperty EditOnSelectionProperty;

        public Boolean EditOnSelection
        {
            get { return (Boolean)GetValue(EditOnSelectionProperty); }
            set { SetValue(EditOnSelectionProperty, value); }
        }
        #endregion
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Captured before the base class handles the press, which can change selection, so the
            // button-up handler can tell a click on an item that was already selected from the
            // click that selected it.
            IsSelectedBeforeClick = IsSelected;
            // The second press of a double click has ClickCount 2 and leaves the event alone, so
            // the Set from OnMouseDoubleClick stays in force for the waiting thread.
            if (e.ClickCount == 1) CancelPendingEditEvent.Reset();

            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            CancelPendingEditEvent.Set();
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (IsSelectedBeforeClick && IsSelected)
            {
                // Each qualifying click starts its own thread, and every such thread waits on the
                // same shared event.
                new System.Threading.Thread(EditWaitProc).Start();
            }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            // Enters edit mode at once, with no delay thread, so a later double click does not
            // cancel it.
            if (EditOnSelection)
            {
                EnterEditMode();
            }
        }
    }
}
