/*
 * Keeps a WPF Color and four integer channel properties (alpha, red, green, blue) in sync in both
 * directions, and offers reflected lists of named and system colors to pick from. Setting Color
 * pushes its components into the channel properties, and changing any channel rebuilds Color from
 * all four. Two instance flags stop the loop: _isColorChanging stops the channel callbacks from
 * rebuilding Color while it is being split, and _isChannelChanging stops a rebuilt Color from
 * being split back. Choosing a non-null SelectedColorItem assigns its color to Color, which then
 * flows out to the channels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melravik.Controls
{
    /// <summary>
    /// Represents a control that allows the user to choose a color.
    /// </summary>
    public class ColorChooser : Control
    {
        /// <summary>
        /// Built once by the static constructor and used as the default values of NamedColorItems
        /// and SystemColorItems, so every instance shares the same arrays until its own property is
        /// set.
        /// </summary>
        private static ColorItem[] _namedColorItems;
        private static ColorItem[] _systemColorItems;

        /// <summary>
        /// True while OnColorChanged is copying Color into the channel properties;
        /// UpdateColorFromArgb does nothing while it is set.
        /// </summary>
        private bool _isColorChanging = false;
        /// <summary>
        /// True while UpdateColorFromArgb writes a rebuilt Color; OnColorChanged then skips copying
        /// it back into the channels, which already hold those values.
        /// </summary>
        private bool _isChannelChanging = false;

        static ColorChooser()
        {
            // The defaults agree with each other: Colors.Black has A 255 and R, G, B 0, which
            // matches the ColorOpacity default of 255 and the channel defaults of 0.
            ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorChooser),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

            SelectedColorItemProperty = DependencyProperty.Register("SelectedColorItem", typeof(ColorItem), typeof(ColorChooser),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorItemChanged));

            // Each channel property is coerced into 0..255 before its change callback runs, so 300
            // is stored as 255 and -5 as 0.
            ColorOpacityProperty = DependencyProperty.Register("ColorOpacity", typeof(int), typeof(ColorChooser),
                new FrameworkPropertyMetadata(255, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnOpacityChanged, CoerceOpacity));

            RedValueProperty = DependencyProperty.Register("RedValue", typeof(int), typeof(ColorChooser),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRedValueChanged, CoerceOpacity));

            GreenValueProperty = DependencyProperty.Register("GreenValue", typeof(int), typeof(ColorChooser),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGreenValueChanged, CoerceChannel));

            BlueValueProperty = DependencyProperty.Register("BlueValue", typeof(int), typeof(ColorChooser),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBlueValueChanged, CoerceChannel));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorChooser), new FrameworkPropertyMetadata(typeof(ColorChooser)));

            _namedColorItems = GetColorItems(typeof(Colors));
            NamedColorItemsProperty = DependencyProperty.Register("NamedColorItems",
                typeof(IEnumerable<ColorItem>), typeof(ColorChooser), new UIPropertyMetadata(_namedColorItems));

            _systemColorItems = GetColorItems(typeof(SystemColors));
            SystemColorItemsProperty = DependencyProperty.Register("SystemColorItems",
                typeof(IEnumerable<ColorItem>), typeof(ColorChooser), new UIPropertyMetadata(_systemColorItems));
        }

        /// <summary>
        /// Reflects the public static properties of the given type and keeps only those whose type
        /// is Color, pairing each value with its property name. Other members, such as the brush
        /// and resource key properties on SystemColors, are skipped.
        /// </summary>
        private static ColorItem[] GetColorItems(Type type)
        {
            var properties = type.GetProperties(BindingFlags.Static | BindingFlags.Public);
            var items = new List<ColorItem>(properties.Length);

            foreach (var propInfo in properties)
            {
                if (propInfo.PropertyType == typeof(Color))
                {
                    // Static properties need no instance, so the target and the index arguments
                    // are both null.
                    var color = (Color)propInfo.GetValue(null, null);
                    var item = new ColorItem(color, propInfo.Name);
                    items.Add(item);
                }
            }
            return items.ToArray();
        }

        /* PROPERTIES */

        #region Color
        public static readonly DependencyProperty ColorProperty;

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        private static void OnColorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((ColorChooser)target).OnColorChanged();
        }

        public event EventHandler ColorChanged;

        /// <summary>
        /// Runs after every change to Color, whether it was set directly, through SelectedColorItem
        /// or by UpdateColorFromArgb.
        /// </summary>
        protected virtual void OnColorChanged()
        {
            try
            {
                _isColorChanging = true;
                // When the change came from a channel edit, the channels already match, so they
                // are not rewritten.
                if (!_isChannelChanging)
                {
                    Color color = Color;
                    // Each assignment fires that channel's callback and its event.
                    // UpdateColorFromArgb is guarded by _isColorChanging. Without the guard,
                    // setting ColorOpacity first would rebuild Color from the red, green and blue
                    // values that have not been updated yet, and would overwrite the new color.
                    ColorOpacity = color.A;
                    RedValue = color.R;
                    GreenValue = color.G;
                    BlueValue = color.B;
                }
            }
            finally
            {
                // The flag is reset in finally, so a failing setter or callback cannot leave later
                // channel edits ignored for good.
                _isColorChanging = false;
            }
            // Raised whether or not the channels were rewritten, and only after the flag is
            // cleared.
            if (ColorChanged != null)
                ColorChanged(this, EventArgs.Empty);
        }
        #endregion

        #region NamedColorItems
        public static readonly DependencyProperty NamedColorItemsProperty;

        public IEnumerable<ColorItem> NamedColorItems
        {
            get { return (IEnumerable<ColorItem>)GetValue(NamedColorItemsProperty); }
            set { SetValue(NamedColorItemsProperty, value); }
        }
        #endregion

        #region SystemColorItems
        public static readonly DependencyProperty SystemColorItemsProperty;

        public IEnumerable<ColorItem> SystemColorItems
        {
            get { return (IEnumerable<ColorItem>)GetValue(SystemColorItemsProperty); }
            set { SetValue(SystemColorItemsProperty, value); }
        }
        #endregion

        #region SelectedColorItem
        public static readonly DependencyProperty SelectedColorItemProperty;

        public ColorItem SelectedColorItem
        {
            get { return (ColorItem)GetValue(SelectedColorItemProperty); }
            set { SetValue(SelectedColorItemProperty, value); }
        }

        private static void OnSelectedColorItemChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((ColorChooser)target).OnSelectedColorItemChanged();
        }

        /// <summary>
        /// A null selection leaves Color unchanged. Setting Color by other means does not change
        /// SelectedColorItem.
        /// </summary>
        protected virtual void OnSelectedColorItemChanged()
        {
            if (SelectedColorItem != null)
                Color = SelectedColorItem.Color;
        }
        #endregion

        /// <summary>
        /// Called by every channel change callback.
        /// </summary>
        protected void UpdateColorFromArgb()
        {
            if (!_isColorChanging)
            {
                try
                {
                    // Set before assigning Color so that the OnColorChanged call that follows does
                    // not split the value back into the channels it came from.
                    _isChannelChanging = true;
                    // The byte casts cannot truncate, because coercion already limits each channel
                    // to 0..255.
                    var value = Color.FromArgb((byte)ColorOpacity, (byte)RedValue, (byte)GreenValue, (byte)BlueValue);
                    Color = value;
                }
                finally
                {
                    _isChannelChanging = false;
                }
            }
        }

        #region ColorOpacity
        public static readonly DependencyProperty ColorOpacityProperty;

        public int ColorOpacity
        {
            get { return (int)GetValue(ColorOpacityProperty); }
            set { SetValue(ColorOpacityProperty, value); }
        }

        private static void OnOpacityChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((ColorChooser)target).OnOpacityChanged();
        }

        public event EventHandler OpacityChanged;

        /// <summary>
        /// Rebuilds Color before raising OpacityChanged, so handlers see the updated Color unless
        /// the change came from OnColorChanged itself.
        /// </summary>
        protected virtual void OnOpacityChanged()
        {
            UpdateColorFromArgb();
            if (OpacityChanged != null)
                OpacityChanged(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Clamps the incoming int to 0..255: 300 becomes 255, -5 becomes 0, and 128 is kept.
        /// </summary>
        private static object CoerceOpacity(DependencyObject d, object baseValue)
        {
            return Math.Max(0, Math.Min(255, (int)baseValue));
        }

        /// <summary>
        /// The same clamp as CoerceOpacity, used by the green and blue properties.
        /// </summary>
        private static object CoerceChannel(DependencyObject d, object baseValue)
        {
            return Math.Max(0, Math.Min(255, (int)baseValue));
        }

        #region RedValue
        public static readonly DependencyProperty RedValueProperty;

        public int RedValue
        {
            get { return (int)GetValue(RedValueProperty); }
            set { SetValue(RedValueProperty, value); }
        }

        private static void OnRedValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((ColorChooser)target).OnRedValueChanged();
        }

        public event EventHandler RedValueChanged;

        protected virtual void OnRedValueChanged()
        {
            UpdateColorFromArgb();
            if (RedValueChanged != null)
                RedValueChanged(this, EventArgs.Empty);
        }
        #endregion

        #region GreenValue
        public static readonly DependencyProperty GreenValueProperty;

        public int GreenValue
        {
            get { return (int)GetValue(GreenValueProperty); }
            set { SetValue(GreenValueProperty, value); }
        }

        private static void OnGreenValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((ColorChooser)target).OnGreenValueChanged();
        }

        public event EventHandler GreenValueChanged;

        protected virtual void OnGreenValueChanged()
        {
            UpdateColorFromArgb();
            if (GreenValueChanged != null)
                GreenValueChanged(this, EventArgs.Empty);
        }
        #endregion

        #region BlueValue
        public static readonly DependencyProperty BlueValueProperty;

        public int BlueValue
        {
            get { return (int)GetValue(BlueValueProperty); }
            set { SetValue(BlueValueProperty, value); }
        }

        private static void OnBlueValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((ColorChooser)target).OnBlueValueChanged();
        }

        public event EventHandler BlueValueChanged;

        protected virtual void OnBlueValueChanged()
        {
            UpdateColorFromArgb();
            if (BlueValueChanged != null)
                BlueValueChanged(this, EventArgs.Empty);
        }
        #endregion
    }
}
