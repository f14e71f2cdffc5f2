/*
 * Bit flags of the COFF file header Characteristics field; each member is one bit of the 16-bit
 * value, and several can be set together.
 */
using System;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Defines bitfields for PE file characteristics.
    /// </summary>
    [Flags()]
    public enum FileCharacteristics : ushort
    {
        RelocationsStripped = 1,
        ExecutableImage = 2,
        LineNumbersStripped = 4,
        LocalSymbolsStripped = 8,
        AggressivelyTrimWorkingSet = 0x10,
        LargeAddressAware = 0x20,
        /// <summary>
        /// Bit 0x40 has no member, so the values skip from 0x20 to 0x80.
        /// </summary>
        BytesReversedLow = 0x80,
        Machine32Bit = 0x100,
        DebugInfoStripped = 0x200,
        RunFromSwap_RemovableMedia = 0x400,
        RunFromSwap_Network = 0x800,
        SystemFile = 0x1000,
        DynamicLinkLibrary = 0x2000,
        UniprocessorSystemOnly = 0x4000,
        BytesReversedHigh = 0x8000
    }
}
