/*
 * Flags of the CLI header's image flags field, such as IL-only code and strong-name signing.
 */
using System;

namespace Melravik.Mirror.PeFormat
{
    [Flags]
    public enum CorImageFlags : uint
    {
        IlOnly = 0x1,
        Requires32Bit = 0x2,
        IlLibrary = 0x4,
        StrongNameSigned = 0x8,
        NativeEntryPoint = 0x10,
        TrackDebugData = 0x00010000
    }
}
