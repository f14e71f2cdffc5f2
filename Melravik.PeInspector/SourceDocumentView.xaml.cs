/*
 * Builds a flow document from the view model's runs each time the data context changes, and clears
 * the viewer when the context is not a SourceDocumentViewModel. All runs go into one paragraph. A
 * run whose text is exactly "\n" becomes a line break. Every other run becomes a coloured Run, and
 * when it has a target it is wrapped in a Hyperlink bound to the view model's navigate command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Melravik.PeInspector.Reflection;

namespace Melravik.PeInspector
{
    /// <summary>
    /// The view of a SourceDocumentViewModel. It turns the runs into a flow document: each kind of
    /// text in its colour, each reference a link that navigates to its target.
    /// </summary>
    public partial class SourceDocumentView : UserControl
    {
        public SourceDocumentView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ShowDocument(e.NewValue as SourceDocumentViewModel);
        }

        private void ShowDocument(SourceDocumentViewModel viewModel)
        {
            if (viewModel == null)
            {
                DocumentViewer.Document = null;
                return;
            }

            var paragraph = new Paragraph();
            foreach (var run in viewModel.Runs)
            {
                // Only a run whose whole text is "\n" becomes a break; a newline inside longer
                // text stays in its Run.
                if (run.Text == "\n")
                {
                    paragraph.Inlines.Add(new LineBreak());
                    continue;
                }
                Inline inline = new Run(run.Text) { Foreground = GetBrush(run.Type) };
                // The run's target is the command parameter, so NavigateToCommand receives that
                // target.
                if (run.Target != null)
                    inline = new Hyperlink(inline) { Command = viewModel.NavigateToCommand, CommandParameter = run.Target };
                paragraph.Inlines.Add(inline);
            }
            // With a page width of 4000, long code lines run far before they wrap.
            DocumentViewer.Document = new FlowDocument(paragraph)
            {
                FontFamily = new FontFamily("Consolas, Courier New"),
                FontSize = 12,
                PageWidth = 4000,
                TextAlignment = TextAlignment.Left
            };
        }

        private static Brush GetBrush(CodeTextType type)
        {
            // Keywords and XML attribute values share blue; any kind not listed is black.
            switch (type)
            {
                case CodeTextType.Keyword: return Brushes.Blue;
                case CodeTextType.Literal: return Brushes.Brown;
                case CodeTextType.Comment: return Brushes.Green;
                case CodeTextType.XmlElementName: return Brushes.DarkRed;
                case CodeTextType.XmlAttributeName: return Brushes.Red;
                case CodeTextType.XmlAttributeValue: return Brushes.Blue;
                case CodeTextType.XmlEntityName: return Brushes.Gray;
                default: return Brushes.Black;
            }
        }
    }
}
