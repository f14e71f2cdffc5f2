using System.Windows;

namespace Melravik.Environment
{
    /// <summary>
    /// Provides a strongly typed programming interface for styles that are common
    /// to all editors throughout the application.
    /// </summary>
    public static class EditorStyleKeys
    {
        /// <summary>Key for the color of interactive control under the mouse cursor.</summary>
        public static readonly object ControlHoverColorKey = new ComponentResourceKey(typeof(EditorStyleKeys), "ControlHoverColorKey");

        /// <summary>Key for the brush of interactive control under the mouse cursor.</summary>
        public static readonly object ControlHoverBrushKey = new ComponentResourceKey(typeof(EditorStyleKeys), "ControlHoverBrushKey");

        /// <summary>Key for a brush-based resource that styles the background of data control sections.</summary>
        public static readonly object SectionBackgroundBrushKey = new ComponentResourceKey(typeof(EditorStyleKeys), "SectionBackground");

        /// <summary>Key for a style that styles the border of data control sections.</summary>
        public static readonly object SectionBorderStyleKey = new ComponentResourceKey(typeof(EditorStyleKeys), "SectionBorderStyle");

        /// <summary>Key for the background brush resource used to paint active document tabs.</summary>
        public static readonly object ActiveDocumentTabBackgroundBrushKey = new ComponentResourceKey(typeof(EditorStyleKeys), "ActiveDocumentTabBrush");

        /// <summary>Key for the background brush resource used to paint selected tabs.</summary>
        public static readonly object SelectedTabBackgroundBrushKey = new ComponentResourceKey(typeof(EditorStyleKeys), "SelectedTabBackgroundBrush");

        /// <summary>Key for the background brush resource used for foreground of selected tabs.</summary>
        public static readonly object SelectedTabForegroundBrushKey = new ComponentResourceKey(typeof(EditorStyleKeys), "SelectedTabForegroundBrush");

        /// <summary>Key for the <see cref="DataTemplate"/> resource used to render <see cref="ProgressInfo"/> objects.</summary>
        public static readonly object ProgressInfoTemplateKey = new ComponentResourceKey(typeof(EditorStyleKeys), "ProgressInfoTemplateKey");

        /// <summary>Key for the <see cref="Style"/> resource used to tab button controls over a document.</summary>
        public static readonly object DocumentTabButtonStyleKey = new ComponentResourceKey(typeof(EditorStyleKeys), "DocumentTabButtonStyleKey");

        /// <summary>Key for the <see cref="Style"/> resource used to render TreeView nodes.</summary>
        public static readonly object TreeNodeStyleKey = new ComponentResourceKey(typeof(EditorStyleKeys), "TreeNodeStyleKey");

        /// <summary>Key for the <see cref="Style"/> resource used to section tabs.</summary>
        public static readonly object SectionTabStyleKey = new ComponentResourceKey(typeof(EditorStyleKeys), "SectionTabStyleKey");

        /// <summary>Key for the <see cref="Style"/> resource used for section <see cref="TabControl"/> controls.</summary>
        public static readonly object SectionTabControlStyleKey = new ComponentResourceKey(typeof(EditorStyleKeys), "SectionTabControlStyleKey");

        /// <summary>Key for the <see cref="DataTemplate"/> resource that displays <see cref="CommandViewModel"/> objects.</summary>
        public static readonly object CommandViewTemplateKey = new ComponentResourceKey(typeof(EditorStyleKeys), "CommandViewTemplateKey");

        /// <summary>Key for the <see cref="Style"/> resource that renders checkmarks.</summary>
        public static readonly object CheckmarkGlyphKey = new ComponentResourceKey(typeof(EditorStyleKeys), "CheckmarkGlyphKey");

        /// <summary>Key for the <see cref="Style"/> resource that renders a right-pointing arrow.</summary>
        public static readonly object RightArrowGlyphKey = new ComponentResourceKey(typeof(EditorStyleKeys), "RightArrowGlyphKey");

        /// <summary>Key for the <see cref="Style"/> resource that renders a up-pointing arrow.</summary>
        public static readonly object UpArrowGlyphKey = new ComponentResourceKey(typeof(EditorStyleKeys), "UpArrowGlyphKey");

        /// <summary>Key for the <see cref="Style"/> resource that renders a down-pointing arrow.</summary>
        public static readonly object DownArrowGlyphKey = new ComponentResourceKey(typeof(EditorStyleKeys), "DownArrowGlyphKey");
    }
}
