/*
 * Section header Characteristics flags, held as a uint. Most members are single bits. Bits 20-23
 * instead hold an alignment number from 1 to 14, read through AlignmentMask and meaning 2^(n-1)
 * bytes, and some pairs of names share one bit.
 */
using System;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Defines bitfields for optional header section characteristics.
    /// </summary>
    [Flags]
    public enum SectionCharacteristics : uint
    {
        Regular = 0,
        DSection = 0x00000001,
        NoLoad = 0x00000002,
        Group = 0x00000004,
        SoPad = 0x00000008, // Not valid for executable images.
        Copy = 0x00000010, // Not valid for executable images.
        Code = 0x00000020,
        InitializedData = 0x00000040,
        UninitializedData = 0x00000080,
        Other = 0x00000100,
        LinkerInfo = 0x00000200,
        Over = 0x00000400,
        Removable = 0x00000800,
        Comdat = 0x00001000,
        Reserved2 = 0x00002000,
        MemoryPRotected = 0x00004000,
        NoDeferSpeculativeExceptions = 0x00004000,
        GpRelative = 0x00008000,
        FarData = 0x00008000,
        SysHeap = 0x00010000,
        Purgeable = 0x00020000,
        Memory16Bit = 0x00020000,
        MemoryLocked = 0x00040000,
        MemoryPreload = 0x00080000,
        /// <summary>
        /// Alignment values are numbers, not flags: Align16Bytes is 5 &lt;&lt; 20, so (value &amp;
        /// AlignmentMask) &gt;&gt; 20 = 5, and 2^(5-1) = 16 bytes. HasFlag(Align1Byte) is also true
        /// for Align4Bytes, since 3 includes bit 1.
        /// </summary>
        Align1Byte = 0x00100000,
        Align2Bytes = 0x00200000,
        Align4Bytes = 0x00300000,
        Align8Bytes = 0x00400000,
        Align16Bytes = 0x00500000,
        Align32Bytes = 0x00600000,
        Align64Bytes = 0x00700000,
        Align128Bytes = 0x00800000,
        Align256Bytes = 0x00900000,
        Align512Bytes = 0x00A00000,
        Align1KBytes = 0x00B00000,
        Align2KBytes = 0x00C00000,
        Align4KBytes = 0x00D00000,
        Align8KBytes = 0x00E00000,
        AlignmentMask = 0x00F00000,
        ContainsExtendedRelocations = 0x01000000,
        MemoryDiscardable = 0x02000000,
        NotCached = 0x04000000,
        NotPageable = 0x08000000,
        Shared = 0x10000000,
        Executable = 0x20000000,
        Readable = 0x40000000,
        /// <summary>
        /// Writable is the top bit 0x80000000, which needs the uint base type.
        /// </summary>
        Writable = 0x80000000
    }
}
