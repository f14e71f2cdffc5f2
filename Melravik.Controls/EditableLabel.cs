/*
 * A label whose committed value is Text, with EditText serving as the working copy while IsEditing
 * is true. A double-click starts editing by copying Text into EditText. Pressing Return or losing
 * keyboard focus commits EditText back to Text. Escape only clears IsEditing, leaving Text
 * unchanged and EditText still holding the abandoned value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melravik.Controls
{
    public class EditableLabel : Control
    {
        /// <summary>
        /// Points the default style key at this type so that the theme style written for
        /// EditableLabel is applied.
        /// </summary>
        static EditableLabel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableLabel),
                new FrameworkPropertyMetadata(typeof(EditableLabel)));
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty
            .Register("Text",typeof(string),typeof(EditableLabel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty EditTextProperty = DependencyProperty
            .Register("EditText", typeof(string), typeof(EditableLabel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string EditText
        {
            get { return (string)GetValue(EditTextProperty); }
            set { SetValue(EditTextProperty, value); }
        }

        public static readonly DependencyProperty IsEditingProperty = DependencyProperty
            .Register("IsEditing", typeof(bool), typeof(EditableLabel), new PropertyMetadata(false));

        public bool IsEditing {
            get { return (bool)GetValue (IsEditingProperty); }
            set { SetValue (IsEditingProperty, value); }
        }

        /// <summary>
        /// The copy is made before IsEditing turns on, so the working text is already in place when
        /// the editing state begins.
        /// </summary>
        public void BeginEditing()
        {
            
            EditText = Text;
            IsEditing = true;
        }

        public void EndEditing()
        {
            Text = EditText;
            IsEditing = false;
        }

        /// <summary>
        /// EditText is not reset here; the next BeginEditing overwrites it with Text.
        /// </summary>
        public void CancelEditing()
        {
            IsEditing = false;
        }

        /// <summary>
        /// The guard stops a double-click made during editing from overwriting EditText with Text
        /// and discarding the typed changes.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (!IsEditing) BeginEditing();
            e.Handled = true;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (IsEditing) EndEditing();
            e.Handled = true;
        }

        /// <summary>
        /// Return commits only while editing but is marked handled either way. Escape calls
        /// CancelEditing even when not editing, which just leaves IsEditing false. Other keys pass
        /// through unhandled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var key = e.Key;
            if (key == Key.Return)
            {
                if (IsEditing) EndEditing();
                e.Handled = true;
            }
            else if (key == Key.Escape)
            {
                CancelEditing();
                e.Handled = true;
            }
        }
    }
}
