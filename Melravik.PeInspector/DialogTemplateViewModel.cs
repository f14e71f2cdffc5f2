using System.Collections.Generic;
using System.Linq;
using Melravik.Mirror.PeFormat.Resources;

namespace Melravik.PeInspector
{
    /// <summary>
    /// The preview of a dialog resource: its frame and controls laid out in pixels. Dialog units
    /// are converted with the base units of the 8-point MS Shell Dlg font at 96 dpi, so one
    /// horizontal unit is 1.5 pixels and one vertical unit 1.625 pixels.
    /// </summary>
    internal class DialogTemplateViewModel
    {
        internal const double HorizontalUnit = 1.5;
        internal const double VerticalUnit = 1.625;

        public DialogTemplateViewModel(DialogTemplate dialogTemplate)
        {
            Caption = dialogTemplate.Title;
            Width = dialogTemplate.Width * HorizontalUnit;
            Height = dialogTemplate.Height * VerticalUnit;
            Items = dialogTemplate.Items.Select(item => new DialogItemViewModel(item)).ToArray();
        }

        public string Caption { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public IList<DialogItemViewModel> Items { get; private set; }
    }
}
