/*
 * Standard window style bits, held in a uint because Popup uses the top bit 0x80000000; the last
 * three members combine others.
 */
using System;
namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// Defines standard style values for windows created with the CreateWindow and CreateWindowEx functions.
    /// </summary>
    [Flags()]
    public enum WindowStyles : uint
    {
        Overlapped = 0x00000000,
        Popup = 0x80000000,
        Child = 0x40000000,
        Minimize = 0x20000000,
        IsVisible = 0x10000000,
        IsDisabled = 0x08000000,
        ClipSiblings = 0x04000000,
        ClipChildren = 0x02000000,
        IsMaximized = 0x01000000,
        /// <summary>
        /// HasCaption is 0x00C00000, HasBorder | HasDialogFrame, so testing for it needs (value
        /// &amp; HasCaption) == HasCaption.
        /// </summary>
        HasCaption = 0x00C00000,
        HasBorder = 0x00800000,
        HasDialogFrame = 0x00400000,
        HasVerticalScrollBar = 0x00200000,
        HasHorizontalScrollBar = 0x00100000,
        HasSystemMenu = 0x00080000,
        HasThickFrame = 0x00040000,
        IsGroup = 0x00020000,
        IsTabStop = 0x00010000,
        /// <summary>
        /// HasMinimizeBox and HasMaximizeBox share the bits of IsGroup and IsTabStop; which meaning
        /// applies depends on whether the window is a control.
        /// </summary>
        HasMinimizeBox = 0x00020000,
        HasMaximizeBox = 0x00010000,
        /// <summary>
        /// OverlappedWindow is 0x00CF0000: a caption, a system menu, a thick frame and both boxes.
        /// </summary>
        OverlappedWindow = Overlapped | HasCaption | HasSystemMenu | HasThickFrame | HasMinimizeBox | HasMaximizeBox,
        PopupWindow = Popup | HasBorder | HasSystemMenu,
        ChildWindow = Child
    }
}
