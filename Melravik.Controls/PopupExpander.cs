using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls {
    /// <summary>
    /// An expander that pops up and style the expanded state popup.
    /// </summary>
    public class PopupExpander : Expander {
        /// <summary>
        /// Identifies the PopupStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupStyleProperty =
            DependencyProperty.Register("PopupStyle", typeof(Style),
            typeof(PopupExpander), new UIPropertyMetadata(null));

        /// <summary>
        /// Initializes the <see cref="PopupExpander"/> class.
        /// </summary>
        static PopupExpander() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupExpander),
                new FrameworkPropertyMetadata(typeof(PopupExpander)));
        }

        /// <summary>
        /// Style applied to the popup shown in the expanded state.
        /// </summary>
        public Style PopupStyle {
            get { return (Style)GetValue(PopupStyleProperty); }
            set { SetValue(PopupStyleProperty, value); }
        }
    }
}
