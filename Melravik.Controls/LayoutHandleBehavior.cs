namespace Melravik.Controls
{
    /// <summary>
    /// Defines the type of behavior for a layout element.
    /// </summary>
    public enum LayoutHandleBehavior
    {
        /// <summary>
        /// Move drags the whole element; the other values name the edge or corner being resized.
        /// </summary>
        None,
        Move,
        TopLeft,
        Top,
        TopRight,
        Left,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }
}
