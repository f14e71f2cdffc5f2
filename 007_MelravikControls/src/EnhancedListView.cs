using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melravik.Controls {
    /// <summary>
    /// A list view that supports command activated event via ItemActivatedCommand property
    /// </summary>
    public class EnhancedListView : ListView {
        /// <summary>
        /// Command to run when an item is activated; null by default.
        /// </summary>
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
    }
}
