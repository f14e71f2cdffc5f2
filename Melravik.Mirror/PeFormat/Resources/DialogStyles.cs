using System;
namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// Defines styles for dialog template data.
    /// </summary>
    [Flags]
    public enum DialogStyles
    {
        /// <summary>
        /// These are bits of the dialog template style field.
        /// </summary>
        AbsoluteAlignment = 0x00000001, // Align the dialog to absolute coordinates.
        SystemModal = 0x00000002, // Create a system modal windows.
        LocalEditStorage = 0x00000020, // Allocate memory for the edit control buffers locally.
        UserFont = 0x00000040, // Use the font described in the extended template data.
        ModalFrame = 0x00000080, // Create a modal dialog with a dialog frame.
        NoIdle = 0x00000100, // Create a dialog that does not receive WM_ENTERIDLE messages.
        SetForeground = 0x00000200, // Create a dialog that will run in the foreground context.
        Has3DLook = 0x00000004,
        FixedSys = 0x00000008,
        NoFailCreate = 0x00000010,
        IsControl = 0x00000400,
        Center = 0x00000800,
        CenterMouse = 0x00001000,
        HasContextHelp = 0x00002000,
        /// <summary>
        /// UseShellFont is UserFont plus FixedSys, so it counts as set only when both bits are.
        /// HasFlag on it requires both.
        /// </summary>
        UseShellFont = 0x00000040 + 0x00000008
    }
}
