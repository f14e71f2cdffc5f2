/*
 * A TreeViewItem that switches into an in-place edit state, tracked by IsEditing, in two ways:
 * when it becomes selected with EditOnSelection on, or when an already selected item is clicked
 * again and no double-click follows within half a second. Mouse-down records the prior selection
 * and resets a ManualResetEvent, and a double-click sets it. Mouse-up on an item that was and
 * still is selected starts a background wait on that event, which calls EnterEditMode on the UI
 * thread if the event stays unsignalled. The template part named by EditorPartName gets focus when
 * editing starts, and losing keyboard focus or running EndEditCommand turns IsEditing off. Child
 * containers are created as the same type and receive this item's Text binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;


namespace Melravik
{
    internal class EnhancedTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// OnApplyTemplate looks this name up in the control template. If no element has it, or the
        /// element is not an IInputElement, EditorPart stays null and entering edit mode only sets
        /// IsEditing.
        /// </summary>
        public const string EditorPartName = "PART_Editor";


        /// <summary>
        /// Each instance's constructor binds these routed commands to handlers, and EndEditCommand
        /// sets IsEditing to false.
        /// </summary>
        public static ICommand EndEditCommand { get; private set; }
        public static ICommand CancelEditCommand { get; private set; }
        
        static EnhancedTreeViewItem()
        {
            EditTemplateProperty = DependencyProperty.Register("EditTemplate", typeof( DataTemplate ),
                typeof( EnhancedTreeViewItem ), new UIPropertyMetadata( null ) );
            
            // Text binds two-way by default, so a binding declared without a Mode writes edited
            // text back to its source.
            TextProperty = DependencyProperty.Register("Text", typeof( string ), typeof(EnhancedTreeViewItem ),
                new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

            IsEditingProperty = DependencyProperty.Register( "IsEditing", typeof( bool ), typeof(EnhancedTreeViewItem ),
                new UIPropertyMetadata( false ) );

            EditOnSelectionProperty = DependencyProperty.Register("EditOnSelection", typeof(bool), typeof(EnhancedTreeViewItem), new UIPropertyMetadata(false));

            EndEditCommand = new RoutedCommand();
            CancelEditCommand = new RoutedCommand();

        }

        public EnhancedTreeViewItem()
        {
            // The event starts unsignalled, and one instance is reused across clicks: each
            // single-click mouse-down resets it and a double-click sets it.
            CancelPendingEditEvent = new ManualResetEvent( false );
            CommandBindings.Add( new CommandBinding( EndEditCommand, EndEditCommand_Executed ) );
            CommandBindings.Add( new CommandBinding( CancelEditCommand, CancelEditCommand_Executed ) );
        }

        #region Ovverrides

        /// <summary>
        /// Generated children are EnhancedTreeViewItem too, so nested levels get the same editing
        /// behaviour. A Text binding set on this item is applied to each child, so the child
        /// evaluates the same binding in its own context.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            EnhancedTreeViewItem item = new EnhancedTreeViewItem();

            // copy binding set on parent TreeViewItems
            System.Windows.Data.BindingBase binding = System.Windows.Data.BindingOperations.GetBindingBase(this, TextProperty);
            if (binding != null)
                item.SetBinding(TextProperty, binding);

            // return copied item
            return item;
        }

        #endregion // Overrides

        #region Commands

        private void EndEditCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IsEditing = false;
        }

        private void CancelEditCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        #endregion // Commands

        #region Overrides

        #region EditTemplate Property

        public static readonly DependencyProperty EditTemplateProperty;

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

        #endregion
        #region Text Property

        public static readonly DependencyProperty TextProperty;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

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

        #endregion // Text Property

        #region EditorPart Property

        protected IInputElement EditorPart
        {
            get
            {
                return _editorPart;
            }

            // The handler is detached from the old element before the new one is stored, so a
            // template that is applied again leaves no handler on a discarded editor.
            set
            {
                if( _editorPart != null )
                {
                    _editorPart.LostKeyboardFocus -= EditorPart_LostKeyboardFocus;
                }

                _editorPart = value;

                if( _editorPart != null )
                {
                    _editorPart.LostKeyboardFocus += EditorPart_LostKeyboardFocus;
                }
            }
        }
        private IInputElement _editorPart;
        /// <summary>
        /// Leaving the editor ends editing, and nothing here restores Text, so whatever the editor
        /// wrote is kept.
        /// </summary>
        private void EditorPart_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsEditing = false;
        }

        #endregion // EditorPart Property

        #region \ Part Template Support 

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Find (but DO NOT assume we found) part template expected to be present in the current template.
            EditorPart = Template.FindName(EditorPartName, this) as IInputElement;
        } // OnApplyTemplate()

        #endregion // Part Template Support 

        #region \ Edit Mode

        private void EnterEditMode()
        {
            IsEditing = true;

            if( EditorPart != null )
            {
                EditorPart.Focus();
            }

        } // EnterEditMode()

        #endregion 

        #region \ Related to calling EnterEditMode from MouseLeftButtonUp

        #region IsEditing Property

        public static readonly DependencyProperty IsEditingProperty;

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

        #endregion // IsEditing Property

        #region CancelPendingEditEvent Property

        private ManualResetEvent CancelPendingEditEvent
        {
            get;
            set;
        }

        /// <summary>
        /// This runs on a thread-pool thread started from OnMouseLeftButtonUp. If
        /// OnMouseDoubleClick sets the event within 0.5 s, the wait returns true and no edit
        /// starts. Otherwise EnterEditMode runs through the Dispatcher, because dependency
        /// properties and focus belong to the UI thread. Example: a click at 0 ms followed by a
        /// second click at 200 ms raises a double-click, and the wait ends signalled.
        /// </summary>
        private void EditWaitProc()
        {
            TimeSpan timeout = TimeSpan.FromSeconds(0.5);
            bool signalled = CancelPendingEditEvent.WaitOne(timeout);

            if (!signalled)
                Dispatcher.Invoke(new Action(EnterEditMode));
        }

        #endregion // CancelPendingEditEvent Property

        #region IsSelectedBeforeClick Property

        /// <summary>
        /// Only OnMouseLeftButtonDown writes this, through the private setter.
        /// </summary>
        public bool IsSelectedBeforeClick
        {
            get
            {
                return _isSelectedBeforeClick;
            }

            private set
            {
                _isSelectedBeforeClick = value;
            }
        }
        private bool _isSelectedBeforeClick;

        #endregion // IsSelectedBeforeClick Property

        #region EditOnSelection Property

        public static readonly DependencyProperty EditOnSelectionProperty;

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

        /// <summary>
        /// Selection is captured before base handling, which may select the item. This lets
        /// mouse-up tell a click on an already selected item from the click that selected it. Only
        /// a single click resets the event, so a later click in a double-click sequence does not
        /// clear it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            IsSelectedBeforeClick = IsSelected;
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

            // Both conditions must hold: the item was selected before the press and is still
            // selected afterwards. A first click that only selects the item starts no wait.
            if ((IsSelectedBeforeClick && IsSelected))
            {
                Task.Factory.StartNew(EditWaitProc);
            }
        }

        /// <summary>
        /// With EditOnSelection on, editing starts at once with no half-second delay, on any
        /// selection and not only one made by the mouse.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            if (EditOnSelection)
            {
                EnterEditMode();
            }
        } // OnSelected()


    } // class EnhancedTreeViewItem : TreeViewItem
    #endregion
} // namespace Melravik
