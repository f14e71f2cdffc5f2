using System;

namespace Melravik.Mirror.PeFormat
{
    [Flags]
    public enum DllCharacteristics : ushort
    {
        /// <summary>
        /// The ushort base type matches the header field. The library and Reserved bits are listed
        /// so that every set bit decodes to a name.
        /// </summary>
        None = 0,
        LibraryProcessInit = 0x1, // Per-process library initialization
        LibraryProcessTerm = 0x2, // Per-process library termination
        LibraryThreadInit = 0x4, // Per-thread library initialization
        LibraryThreadTerm = 0x8, // Per-thread library termination
        DynamicBase = 0x0040, // DLL can be relocated at load time.
        ForceIntegrity = 0x0080, // Code Integrity checks are enforced.
        NxCompatible = 0x0100, // Image is NX compatible
        NoIsolation = 0x0200, // Isolation aware, but do not isolate the image
        NoStructuredExceptionHandling = 0x0400, // Does not use structured exception (SE) handling. No SE handler may be called in this image.
        NoBind = 0x0800, // Do not bind the image.
        Reserved1 = 0x1000, // Reserved.
        UsesWdm = 0x2000, // A WDM driver
        Reserved2 = 0x4000, // Reserved.
        TerminalServerAware = 0x8000 // Terminal Server aware.
    }
}
