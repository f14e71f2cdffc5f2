/*
 * Sorts the generated document containers into numbered tab groups and lets a document be torn off
 * into its own window. When items are added, the ItemsChanged handler generates each DocumentItem,
 * gives it its data item as DataContext and appends it to its group's tab list. If the item's
 * group number is not registered, it goes to the selected group, or to a first group created on
 * demand. The group holding keyboard focus becomes SelectedGroup, and that group's tab selection
 * is mirrored into SelectedItem. FloatCommand sets IsFloating, after which the float handler moves
 * the container between its group's list and a FloatingWindow shown later on the dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Melravik.Controls
{
    /// <summary>
    /// Represents a set of individual TabGroup buckets.
    /// </summary>
    public class TabbedDocumentView : TabbedDocumentBase
    {
        public static readonly DependencyProperty SplitOrientationProperty =
            DependencyProperty.Register("SplitOrientation", typeof(Orientation), typeof(TabbedDocumentView),
                new UIPropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// TabStyle, TabTemplate and TabGroupStyle are copied into each group as CreateNewGroup
        /// builds it, by plain assignment, so changing them later does not restyle groups that
        /// already exist.
        /// </summary>
        public static readonly DependencyProperty TabStyleProperty =
            DependencyProperty.Register("TabStyle", typeof(Style), typeof(TabbedDocumentView),
                new UIPropertyMetadata());

        public static readonly DependencyProperty TabTemplateProperty =
            DependencyProperty.Register("TabTemplate", typeof(DataTemplate), typeof(TabbedDocumentView),
                new UIPropertyMetadata());

        public static readonly DependencyProperty TabGroupStyleProperty =
            DependencyProperty.Register("TabGroupStyle", typeof(Style), typeof(TabbedDocumentView),
                new UIPropertyMetadata());

        /// <summary>
        /// Starts at 0 and is post-incremented in CreateNewGroup, so the first group gets ID 0 and
        /// the next one gets 1.
        /// </summary>
        private int _nextGroupID;
        /// <summary>
        /// _groups keeps the groups in creation order for Groups, and _groupTable maps each ID to
        /// its group for lookups by DocumentItem.Group; CreateNewGroup adds every group to both.
        /// </summary>
        private ObservableCollection<DocumentTabGroup> _groups = new ObservableCollection<DocumentTabGroup>();
        private Dictionary<int, DocumentTabGroup> _groupTable = new Dictionary<int, DocumentTabGroup>();

        static TabbedDocumentView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabbedDocumentView),
                    new FrameworkPropertyMetadata(typeof(TabbedDocumentView)));
            // A single RoutedCommand is shared by all instances, and each instance binds its own
            // handler in its constructor.
            TabbedDocumentView.FloatCommand = new RoutedCommand();
        }

        public TabbedDocumentView()
        {
            ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            ItemContainerGenerator.ItemsChanged += new ItemsChangedEventHandler(ItemContainerGenerator_ItemsChanged);

            // Because the binding sits on this control, FloatCommand is handled only when it is
            // raised on this view or on an element inside it.
            this.CommandBindings.Add(
                    new CommandBinding(TabbedDocumentView.FloatCommand,
                    new ExecutedRoutedEventHandler(FloatCommand_Executed)));
        }

        /// <summary>
        /// For an Add, this generates containers for e.ItemCount items starting at e.Position and
        /// places each one in a group; tabs leave their groups in ClearContainerForItemOverride
        /// instead.
        /// </summary>
        void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    IItemContainerGenerator containerGenerator = (IItemContainerGenerator)sender;
                    // Disposing the generator position ends the generation batch, and GenerateNext
                    // is only valid while that batch is open.
                    using (containerGenerator.StartAt(e.Position, GeneratorDirection.Forward))
                    {
                        for (int i = 0; i < e.ItemCount; i++)
                        {
                            // The cast holds in both cases, because GetContainerForItemOverride
                            // returns a DocumentItem and any item that is already a DocumentItem
                            // serves as its own container.
                            DocumentItem container = (DocumentItem)containerGenerator.GenerateNext();
                            // The container's index is used to fetch its data item from
                            // Items, the view the generator indexes into.
                            int index = this.ItemContainerGenerator.IndexFromContainer(container);
                            containerGenerator.PrepareItemContainer(container);

                            // Match the data context first.
                            object item = this.Items[index];
                            // When the item is itself a DocumentItem, this makes the container its
                            // own DataContext.
                            container.DataContext = item;

                            // Attach to the proper group.
                            int group = container.Group;
                            
                            // If it is invalid, then it gets added to our current group.
                            DocumentTabGroup groupContainer = null;
                            // Example: with only group 0 registered, a container whose Group is 5
                            // goes to SelectedGroup, or to Groups.First() when nothing is
                            // selected; on an empty view, EnsureDefaultGroup first creates group
                            // 0.
                            if (!IsGroupValid(group))
                            {
                                groupContainer = SelectedGroup;
                                if (groupContainer == null)
                                {
                                    this.EnsureDefaultGroup();
                                    groupContainer = this.Groups.First();
                                }

                                // Writing the resolved ID back lets the later float and clear
                                // lookups by container.Group find the same group.
                                group = groupContainer._group;
                                container.Group = group;
                            }

                            // This lookup only runs for an ID that IsGroupValid has already
                            // confirmed, so the dictionary indexer does not throw here.
                            if (groupContainer == null)
                                groupContainer = GetGroupContainer(group);

                            ((IList)groupContainer.ItemsSource).Add(container);

                            // Watch group membership or float changes!
                            container.GroupChanged += new EventHandler(Item_GroupChanged);
                            // Both handlers are detached again in ClearContainerForItemOverride.
                            container.IsFloatingChanged += new EventHandler(Item_IsFloatingChanged);
                            // A document that floats when shown leaves its tab at once.
                            if (container.IsFloating)
                                Item_IsFloatingChanged(container, EventArgs.Empty);
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    IItemContainerGenerator removingGenerator = (IItemContainerGenerator)sender;
                    int removedIndex = e.Position.Index;
                    break;
            }
        }

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The tab is taken out of its group's list before the base clear, so it leaves the group
        /// together with its item. A floating document's window closes with it.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            DocumentItem container = (DocumentItem)element;
            container.GroupChanged -= Item_GroupChanged;
            container.IsFloatingChanged -= Item_IsFloatingChanged;
            // GetGroupItemsSource throws KeyNotFoundException if container.Group is not
            // registered; it returns null only when the group's ItemsSource is not an
            // IList<DocumentItem>.
            IList<DocumentItem> source = this.GetGroupItemsSource(container.Group);
            if (source != null)
                source.Remove(container);
            if (container.FloatingWindow != null)
                container.FloatingWindow.Close();

            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Any item that is not already a DocumentItem gets a new DocumentItem as its container.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DocumentItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DocumentItem;
        }

        public Orientation SplitOrientation
        {
            get { return (Orientation)GetValue(SplitOrientationProperty); }
            set { SetValue(SplitOrientationProperty, value); }
        }

        public Style TabStyle
        {
            get { return (Style)GetValue(TabStyleProperty); }
            set { SetValue(TabStyleProperty, value); }
        }

        public DataTemplate TabTemplate
        {
            get { return (DataTemplate)GetValue(TabTemplateProperty); }
            set { SetValue(TabTemplateProperty, value); }
        }

        public Style TabGroupStyle
        {
            get { return (Style)GetValue(TabGroupStyleProperty); }
            set { SetValue(TabGroupStyleProperty, value); }
        }

        public IEnumerable<DocumentTabGroup> Groups
        {
            get { return _groups; }
        }

        /// <summary>
        /// A group is created only when none exist, so repeated calls add at most one group.
        /// </summary>
        protected void EnsureDefaultGroup()
        {
            if (_groups.Count == 0)
                this.CreateNewGroup();
        }

        /// <summary>
        /// Each group receives an ObservableCollection&lt;DocumentItem&gt; as its ItemsSource,
        /// which is what the IList casts in the add, float and clear paths depend on. Its focus
        /// handler makes a focused group the SelectedGroup.
        /// </summary>
        protected void CreateNewGroup()
        {
            // Holding the lock keeps the ID increment and both collection adds together for any
            // caller that also locks this instance.
            lock (this)
            {
                // Example: the first call reads 0, leaving _nextGroupID at 1.
                int newGroup = _nextGroupID++;
                DocumentTabGroup container = new DocumentTabGroup()
                {
                    _group = newGroup,
                    Style = this.TabGroupStyle,
                    ItemContainerStyle = this.TabStyle,
                    ItemTemplate = this.TabTemplate,
                    ContentTemplate = this.ContentTemplate,
                    ContentTemplateSelector = this.ContentTemplateSelector,
                    ContentStringFormat = this.ContentStringFormat,
                    ItemsSource = new ObservableCollection<DocumentItem>()
                };
                container.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(group_IsKeyboardFocusWithinChanged);

                _groups.Add(container);
                _groupTable.Add(newGroup, container);
            }
        }
        public static readonly DependencyProperty SelectedGroupProperty =
            DependencyProperty.Register("SelectedGroup", typeof(DocumentTabGroup),
                typeof(TabbedDocumentView), new UIPropertyMetadata(
                    null, OnSelectedGroupChanged));

        public DocumentTabGroup SelectedGroup
        {
            get { return (DocumentTabGroup)GetValue(SelectedGroupProperty); }
            set { SetValue(SelectedGroupProperty, value); }
        }

        private static void OnSelectedGroupChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
            ((TabbedDocumentView)target).OnSelectedGroupChanged(
                (DocumentTabGroup)e.OldValue, (DocumentTabGroup)e.NewValue);
        }

        /// <summary>
        /// When the callback runs, SelectedGroup already holds newGroup, so SelectedItem is taken
        /// from the new group's selected tab before the group's handler is attached.
        /// </summary>
        protected virtual void OnSelectedGroupChanged(DocumentTabGroup oldGroup,
            DocumentTabGroup newGroup)
        {
            if (oldGroup != null)
            {
                // A new delegate instance still removes the earlier one, because delegates compare
                // equal by target and method.
                oldGroup.SelectionChanged -= new SelectionChangedEventHandler(
                SelectedGroup_SelectionChanged);
            }

            if (SelectedGroup == null)
                this.SelectedItem = null;
            else
            {
                DocumentItem selectedTab =
                    (DocumentItem)this.SelectedGroup.SelectedItem;

                // The tab's DataContext holds the data item set during generation, so SelectedItem
                // receives the data item rather than the tab container.
                this.SelectedItem = selectedTab != null ? selectedTab.DataContext : null;
            }

            if (newGroup != null)
            {
                newGroup.SelectionChanged += new SelectionChangedEventHandler(
                    SelectedGroup_SelectionChanged);
            }
        }

        /// <summary>
        /// This reads SelectedGroup rather than sender; it is attached only to the current
        /// SelectedGroup, so the two are the same group.
        /// </summary>
        void SelectedGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DocumentItem selectedTab = (DocumentItem)this.SelectedGroup.SelectedItem;
            this.SelectedItem = selectedTab != null ? selectedTab.DataContext : null;
        }

        /// <summary>
        /// Focus entering a group selects that group, while focus leaving it keeps the selection as
        /// it is.
        /// </summary>
        private void group_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DocumentTabGroup group = (DocumentTabGroup)sender;
            if (group.IsKeyboardFocusWithin)
                SelectedGroup = group;
        }

        public bool IsGroupValid(int group)
        {
            return _groupTable.ContainsKey(group);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unregistered ID instead of
        /// returning null.
        /// </summary>
        protected DocumentTabGroup GetGroupContainer(int group)
        {
            return _groupTable[group];
        }

        protected IList<DocumentItem> GetGroupItemsSource(int group)
        {
            DocumentTabGroup container = this.GetGroupContainer(group);
            if (container == null)
                return null;

            return container.ItemsSource as IList<DocumentItem>;
        }

        protected int GetGroup(DocumentTabGroup container)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            return container._group;
        }

        void Item_GroupChanged(object sender, EventArgs e)
        {
        }

        private void OnRemoveItems(System.Collections.IEnumerable items)
        {
        }

        /// <summary>
        /// After the base selection logic runs, this syncs IsSelected on the containers of the
        /// removed and added items; added items are also marked IsSelectedWithinGroup.
        /// ContainerFromItem returns null for items that have no generated container, and those
        /// items are skipped.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (e.RemovedItems != null)
            {
                foreach (object o in e.RemovedItems)
                {
                    DocumentItem container = (DocumentItem)this.ItemContainerGenerator.ContainerFromItem(o);
                    if (container != null)
                        container.IsSelected = false;
                }
            }

            if (e.AddedItems != null)
            {
                foreach (object o in e.AddedItems)
                {
                    DocumentItem container = (DocumentItem)this.ItemContainerGenerator.ContainerFromItem(o);
                    if (container != null)
                    {
                        container.IsSelected = true;
                        container.IsSelectedWithinGroup = true;
                    }
                }
            }
        }

        /// <summary>
        /// The command parameter must be the DocumentItem container itself; a null, a plain data
        /// item or anything else is ignored. This method only sets IsFloating, and moving the tab
        /// is left to Item_IsFloatingChanged.
        /// </summary>
        private void FloatCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            object dataContext = e.Parameter;
            if (dataContext == null)
                return;

            DocumentItem container = dataContext as DocumentItem;
            if (container == null)
                return;

            container.IsFloating = true;
        }

        /// <summary>
        /// Floating removes the tab from its group list and queues the window; docking appends the
        /// tab to the end of that list, not at its old position, and queues the window's Close.
        /// </summary>
        private void Item_IsFloatingChanged(object sender, EventArgs e)
        {
            DocumentItem container = (DocumentItem)sender;
            IList<DocumentItem> containerSource = GetGroupItemsSource(container.Group);

            if (container.IsFloating)
            {
                // If the item is floating then we will need to prepare a tear off window to house this item.
                if (containerSource != null)
                    containerSource.Remove(container);

                // BeginInvoke defers creating the window until the dispatcher has finished the
                // current work, which includes the generation loop when this handler is called
                // from there.
                this.Dispatcher.BeginInvoke(new Action<DocumentItem>(ShowFloatingWindow), container);
            }
            else
            {
                if (containerSource != null)
                    containerSource.Add(container);

                // Only dock if the floating window exists.
                if (container.FloatingWindow != null)
                    this.Dispatcher.BeginInvoke(new Action(container.FloatingWindow.Close));
            }
        }

        /// <summary>
        /// The Owner is the application's main window, so the torn-off window stays tied to it. The
        /// Title binding tracks the container's Title, and the container keeps a reference to the
        /// window for the dock and clear paths.
        /// </summary>
        private void ShowFloatingWindow(DocumentItem container)
        {
          FloatingWindow window = new FloatingWindow() {
                    Owner = Application.Current.MainWindow,
                    DataContext = container.DataContext,
                    Style = FloatingWindowStyle,
                    Template = FloatingWindowTemplate,
                };

            window.SetBinding(FloatingWindow.TitleProperty,
                new Binding()
                {
                    Source = container,
                    Path = new PropertyPath(DocumentItem.TitleProperty.Name)
                }
            );

            // The container's visual content is moved into the window, so the document appears
            // there instead of in a tab.
            ContentPresenter content = TabbedDocumentBase.GetVisualTree(container);
            window.Content = content;

            // The window is stored before Show so that a dock or clear that happens later can
            // close it.
            container.FloatingWindow = window;

            window.Show();
        }

        /// <summary>
        /// FloatingWindowTemplate Dependency Property
        /// </summary>
        public static readonly DependencyProperty FloatingWindowTemplateProperty =
            DependencyProperty.Register("FloatingWindowTemplate", typeof(ControlTemplate),
                typeof(TabbedDocumentView), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the FloatingWindowTemplate property.  This dependency property 
        /// indicates the ControlTemplate to use for torn off floating windows.
        /// </summary>
        public ControlTemplate FloatingWindowTemplate
        {
            get { return (ControlTemplate)GetValue(FloatingWindowTemplateProperty); }
            set { SetValue(FloatingWindowTemplateProperty, value); }
        }

        /// <summary>
        /// FloatingWindowStyle Dependency Property
        /// </summary>
        public static readonly DependencyProperty FloatingWindowStyleProperty =
            DependencyProperty.Register("FloatingWindowStyle", typeof(Style),
                typeof(TabbedDocumentView), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the FloatingWindowStyle property.  This dependency property 
        /// indicates the Style to use for torn off floating windows.
        /// </summary>
        public Style FloatingWindowStyle
        {
            get { return (Style)GetValue(FloatingWindowStyleProperty); }
            set { SetValue(FloatingWindowStyleProperty, value); }
        }

        /// <summary>
        /// Assigned once in the static constructor; its parameter must be a DocumentItem container.
        /// </summary>
        public static readonly RoutedCommand FloatCommand;
    }
}
