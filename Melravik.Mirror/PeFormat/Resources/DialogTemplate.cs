using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// A dialog box resource (RT_DIALOG): the dialog's window and its controls, parsed from a
    /// DLGTEMPLATE or DLGTEMPLATEEX. Positions and sizes are in dialog units.
    /// </summary>
    public class DialogTemplate
    {
        /// <summary>
        /// DS_SETFONT: the template names a font.
        /// </summary>
        private const uint SetFontStyle = 0x40;

        private DialogTemplate()
        {
        }

        /// <summary>
        /// True for a DLGTEMPLATEEX, which adds help ids, font weight, italic and character set.
        /// </summary>
        public bool IsExtended { get; private set; }

        public uint HelpId { get; private set; }

        /// <summary>
        /// The window styles; the low word holds the dialog styles.
        /// </summary>
        public WindowStyles Style { get; private set; }

        public DialogStyles DialogStyle
        {
            get { return (DialogStyles)((uint)Style & 0xFFFF); }
        }

        public ExtendedWindowStyles ExtendedStyle { get; private set; }

        public short X { get; private set; }

        public short Y { get; private set; }

        public short Width { get; private set; }

        public short Height { get; private set; }

        /// <summary>
        /// The menu by name, "#n" by ordinal, or null for none.
        /// </summary>
        public string Menu { get; private set; }

        /// <summary>
        /// The window class by name, "#n" by ordinal, or null for the standard dialog class.
        /// </summary>
        public string ClassName { get; private set; }

        public string Title { get; private set; }

        public ushort FontPointSize { get; private set; }

        public ushort FontWeight { get; private set; }

        public bool FontItalic { get; private set; }

        public byte FontCharset { get; private set; }

        /// <summary>
        /// The typeface, or null when the template names no font.
        /// </summary>
        public string FontName { get; private set; }

        public IList<DialogItemTemplate> Items { get; private set; }

        /// <summary>
        /// Parses a dialog resource's data.
        /// </summary>
        public static DialogTemplate Parse(byte[] data)
        {
            var reader = new BinaryReader(new MemoryStream(data));
            var dialog = new DialogTemplate();

            // A DLGTEMPLATEEX starts with version 1 and the signature 0xFFFF; a DLGTEMPLATE starts
            // with its style.
            dialog.IsExtended = data.Length >= 4 && reader.ReadUInt16() == 1 && reader.ReadUInt16() == 0xFFFF;
            if (dialog.IsExtended)
            {
                dialog.HelpId = reader.ReadUInt32();
                dialog.ExtendedStyle = (ExtendedWindowStyles)reader.ReadUInt32();
                dialog.Style = (WindowStyles)reader.ReadUInt32();
            }
            else
            {
                reader.BaseStream.Position = 0;
                dialog.Style = (WindowStyles)reader.ReadUInt32();
                dialog.ExtendedStyle = (ExtendedWindowStyles)reader.ReadUInt32();
            }

            int itemCount = reader.ReadUInt16();
            dialog.X = reader.ReadInt16();
            dialog.Y = reader.ReadInt16();
            dialog.Width = reader.ReadInt16();
            dialog.Height = reader.ReadInt16();
            dialog.Menu = ReadNameOrOrdinal(reader, out _);
            dialog.ClassName = ReadNameOrOrdinal(reader, out _);
            dialog.Title = ReadString(reader);

            // DS_SHELLFONT includes the DS_SETFONT bit.
            if (((uint)dialog.Style & SetFontStyle) != 0)
            {
                dialog.FontPointSize = reader.ReadUInt16();
                if (dialog.IsExtended)
                {
                    dialog.FontWeight = reader.ReadUInt16();
                    dialog.FontItalic = reader.ReadByte() != 0;
                    dialog.FontCharset = reader.ReadByte();
                }
                dialog.FontName = ReadString(reader);
            }

            var items = new List<DialogItemTemplate>();
            for (var i = 0; i < itemCount; i++)
            {
                // Each item starts on a double word boundary.
                reader.BaseStream.Position = (reader.BaseStream.Position + 3) & ~3L;
                var item = new DialogItemTemplate();
                if (dialog.IsExtended)
                {
                    item.HelpId = reader.ReadUInt32();
                    item.ExtendedStyle = (ExtendedWindowStyles)reader.ReadUInt32();
                    item.Style = (WindowStyles)reader.ReadUInt32();
                }
                else
                {
                    item.Style = (WindowStyles)reader.ReadUInt32();
                    item.ExtendedStyle = (ExtendedWindowStyles)reader.ReadUInt32();
                }

                item.X = reader.ReadInt16();
                item.Y = reader.ReadInt16();
                item.Width = reader.ReadInt16();
                item.Height = reader.ReadInt16();
                item.Id = dialog.IsExtended ? reader.ReadInt32() : reader.ReadUInt16();

                var className = ReadNameOrOrdinal(reader, out var classOrdinal);
                item.ItemType = classOrdinal.HasValue ? (DialogItemType)classOrdinal.Value : DialogItemType.Custom;
                item.ClassName = classOrdinal.HasValue ? null : className;
                item.Text = ReadNameOrOrdinal(reader, out _);

                // The count of the standard form includes its own word; the extended form's does not.
                int creationDataSize = reader.ReadUInt16();
                if (!dialog.IsExtended && creationDataSize > 0)
                    creationDataSize -= 2;
                item.CreationData = reader.ReadBytes(creationDataSize);
                items.Add(item);
            }

            dialog.Items = items;
            return dialog;
        }

        /// <summary>
        /// Reads a sz_Or_Ord field: zero for none, 0xFFFF and an ordinal, or a UTF-16 string.
        /// </summary>
        private static string ReadNameOrOrdinal(BinaryReader reader, out int? ordinal)
        {
            ordinal = null;
            var first = reader.ReadUInt16();
            if (first == 0)
                return null;

            if (first == 0xFFFF)
            {
                ordinal = reader.ReadUInt16();
                return "#" + ordinal;
            }

            reader.BaseStream.Position -= 2;
            return ReadString(reader);
        }

        private static string ReadString(BinaryReader reader)
        {
            var text = new StringBuilder();
            for (var c = reader.ReadUInt16(); c != 0; c = reader.ReadUInt16())
                text.Append((char)c);
            return text.ToString();
        }
    }
}
