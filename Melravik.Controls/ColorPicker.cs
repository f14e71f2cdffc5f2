using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melravik.Controls
{
    /// <summary>
    /// Represents a control that allows the user to select a color.
    /// </summary>
    public class ColorPicker : Control
    {
        /// <summary>
        /// Color defaults to black and binds two-way, so a bound source follows the user's choice.
        /// </summary>
        static ColorPicker()
        {
            ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            // Takes its default template from the theme style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        /// <summary>
        /// Identifies the <see cref="Color"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorProperty;

        /// <summary>
        /// Gets or sets the color of this <see cref="ColorPicker"/>.
        /// </summary>
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
