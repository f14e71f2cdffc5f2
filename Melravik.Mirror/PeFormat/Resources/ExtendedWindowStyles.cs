/*
 * Extended window style bits. The type has no Flags attribute, yet its values are single bits,
 * zero defaults and two combinations written as literal ORs.
 */
namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// Defines extended style values for windows created with the CreateWindow and CreateWindowEx functions.
    /// </summary>
    public enum ExtendedWindowStyles
    {
        DialogModalFrame = 0x0001,
        NoParentNotify = 0x0004,
        IsTopMost = 0x0008,
        AcceptFiles = 0x0010,
        IsTransparent = 0x0020,
        IsMdiChild = 0x0040,
        IsToolWindow = 0x0080,
        HasWindowEdge = 0x0100,
        HasClientEdge = 0x0200,
        HasContextHelp = 0x0400,
        Right = 0x1000,
        /// <summary>
        /// Left, LtrReading and HasRightScrollbar are 0, the defaults when Right, RtlReading or
        /// HasLeftScrollbar are clear, so a mask test against them always succeeds.
        /// </summary>
        Left = 0x0000,
        RtlReading = 0x2000,
        LtrReading = 0x0000,
        HasLeftScrollbar = 0x4000,
        HasRightScrollbar = 0x0000,
        IsControlParent = 0x00010000,
        HasStaticEdge = 0x00020000,
        IsAppWindow = 0x00040000,
        /// <summary>
        /// IsOverlappedWindow is 0x300, HasWindowEdge | HasClientEdge; IsPaletteWindow is 0x188,
        /// HasWindowEdge | IsToolWindow | IsTopMost.
        /// </summary>
        IsOverlappedWindow = 0x00000100 | 0x00000200,
        IsPaletteWindow = 0x00000080 | 0x00000100 | 0x00000008,
        IsLayered = 0x00080000,
        NoInheritLayout   = 0x00100000,
        LayoutRtl         = 0x00400000,
        IsComposited   = 0x02000000,
        NoActivate        = 0x08000000
    }
}
