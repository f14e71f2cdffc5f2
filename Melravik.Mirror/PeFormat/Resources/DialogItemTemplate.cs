namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// One control of a <see cref="DialogTemplate"/> (DLGITEMTEMPLATE or DLGITEMTEMPLATEEX).
    /// Positions and sizes are in dialog units.
    /// </summary>
    public class DialogItemTemplate
    {
        internal DialogItemTemplate()
        {
        }

        public uint HelpId { get; internal set; }

        public WindowStyles Style { get; internal set; }

        public ExtendedWindowStyles ExtendedStyle { get; internal set; }

        public short X { get; internal set; }

        public short Y { get; internal set; }

        public short Width { get; internal set; }

        public short Height { get; internal set; }

        public int Id { get; internal set; }

        /// <summary>
        /// The predefined control class, or Custom when <see cref="ClassName"/> names the class.
        /// </summary>
        public DialogItemType ItemType { get; internal set; }

        /// <summary>
        /// The window class by name, or null for a predefined class.
        /// </summary>
        public string ClassName { get; internal set; }

        /// <summary>
        /// The control's text, or "#n" for a resource given by ordinal (such as an icon).
        /// </summary>
        public string Text { get; internal set; }

        /// <summary>
        /// Data handed to the control when it is created; empty when there is none.
        /// </summary>
        public byte[] CreationData { get; internal set; }
    }
}
