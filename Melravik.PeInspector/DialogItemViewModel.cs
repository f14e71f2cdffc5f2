using Melravik.Mirror.PeFormat.Resources;

namespace Melravik.PeInspector
{
    /// <summary>
    /// One control of a dialog preview, placed in pixels relative to the dialog's client area.
    /// </summary>
    internal class DialogItemViewModel
    {
        public DialogItemViewModel(DialogItemTemplate item)
        {
            X = item.X * DialogTemplateViewModel.HorizontalUnit;
            Y = item.Y * DialogTemplateViewModel.VerticalUnit;
            Width = item.Width * DialogTemplateViewModel.HorizontalUnit;
            Height = item.Height * DialogTemplateViewModel.VerticalUnit;
            Text = item.Text;
            // A control of a predefined class is drawn by its kind; any other by its class name.
            Kind = item.ItemType == DialogItemType.Custom ? item.ClassName : item.ItemType.ToString();
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public string Text { get; private set; }

        /// <summary>
        /// "Button", "Edit", "Static", "ListBox", "ScrollBar", "ComboBox", or the window class name.
        /// </summary>
        public string Kind { get; private set; }
    }
}
