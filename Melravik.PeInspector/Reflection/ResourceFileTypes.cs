/*
 * Holds static, read-only file types for resource content, each pairing a display name taken from
 * the Messages resources through UiString.FromString with one wildcard extension pattern.
 */
#region Using Directives

using Melravik.Environment;

#endregion

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Represents file types associated with a Resource.
    /// </summary>
    public static class ResourceFileTypes
    {
        #region Data

        /// <summary>
        /// Raw resource data gets the generic "*.dat" pattern; like the other six entries, its
        /// array holds a single pattern.
        /// </summary>
        public static readonly FileType Data = new FileType(UiString.FromString (Messages.ResourceDataFileType), new[] {"*.dat"});

        public static readonly FileType Cursor = new FileType(UiString.FromString(Messages.CursorFileType), new[] { "*.cur" });

        public static readonly FileType AnimatedCursor = new FileType(UiString.FromString(Messages.AnimatedCursorFileType), new[] { "*.ani" });

        public static readonly FileType Icon = new FileType(UiString.FromString(Messages.IconFileType), new[] { "*.ico" });

        public static readonly FileType Bitmap = new FileType(UiString.FromString(Messages.BitmapFileType), new[] { "*.bmp" });

        public static readonly FileType Font = new FileType(UiString.FromString(Messages.FontFileType), new[] { "*.fon" });

        /// <summary>
        /// Only "*.htm" is listed here, not "*.html".
        /// </summary>
        public static readonly FileType Html = new FileType(UiString.FromString(Messages.HtmlFileType), new[] { "*.htm" });

        #endregion
    }
}
