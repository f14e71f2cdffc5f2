/*
 * A list view that runs ItemActivatedCommand on the selected item when the user double-clicks an
 * item or presses Enter, once base handling of the input is done.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Melravik.Controls {
    /// <summary>
    /// A list view that supports command activated event via ItemActivatedCommand property
    /// </summary>
    public class EnhancedListView : ListView {
        public static readonly DependencyProperty ItemActivatedCommandProperty =
            DependencyProperty.Register("ItemActivatedCommand", typeof(ICommand),
            typeof(EnhancedListView), new UIPropertyMetadata(null));

        /// <summary>
        /// Initializes the <see cref="EnhancedListView"/> class.
        /// </summary>
        static EnhancedListView() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnhancedListView),
                new FrameworkPropertyMetadata(typeof(EnhancedListView)));
        }

        public ICommand ItemActivatedCommand {
            get { return (ICommand)GetValue(ItemActivatedCommandProperty); }
            set { SetValue(ItemActivatedCommandProperty, value); }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e) {
            base.OnMouseDoubleClick(e);
            // The double click counts only when it lands inside an item container, so clicks on
            // headers or empty space run nothing.
            if (ContainerFromElement((DependencyObject)e.OriginalSource) != null)
                OnItemActivated();
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            // Enter activates the current selection after the base key handling has run.
            if (e.Key == Key.Enter)
                OnItemActivated();
        }

        private void OnItemActivated() {
            var command = ItemActivatedCommand;
            // Nothing runs when there is no selection, no command, or the command's CanExecute
            // rejects the item. The selected item is the command parameter.
            if (SelectedItem != null && command != null && command.CanExecute(SelectedItem))
                command.Execute(SelectedItem);
        }
    }
}
