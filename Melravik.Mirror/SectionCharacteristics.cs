using System;

namespace Melravik.Mirror
{
    /// <summary>Charactericst of a section.</summary>
    [Flags]
    public enum SectionCharacteristics : uint
    {
        /// <summary>Reserved for future use.</summary>
        Regular = 0x00000000,

        /// <summary>Reserved for future use.</summary>
        DSection = 0x00000001,

        /// <summary>Reserved for future use.</summary>
        NoLoad = 0x00000002,

        /// <summary>Reserved for future use.</summary>
        Group = 0x00000004,

        /// <summary>The section should not be padded to the next boundary.
        /// This flag is obsolete and is replaced by <see cref="Align1Byte"/>.
        /// This is valid only for object files.</summary>
        SoPad = 0x00000008,

        /// <summary>Reserved for future use.</summary>
        Copy = 0x00000010,

        /// <summary>The section contains executable code.</summary>
        Code = 0x00000020,

        /// <summary>The section contains initialized data.</summary>
        InitializedData = 0x00000040,

        /// <summary>The section contains uninitialized data.</summary>
        UninitializedData = 0x00000080,

        /// <summary>Reserved for future use.</summary>
        Other = 0x00000100,

        /// <summary>The section contains comments or other information.
        /// The .drectve section has this type. This is valid for object files only.</summary>
        LinkerInfo = 0x00000200,

        /// <summary>Reserved for future use.</summary>
        Over = 0x00000400,

        /// <summary>The section will not become part of the image.
        /// This is valid only for object files.</summary>
        Removable = 0x00000800,

        /// <summary>The section contains COMDAT data.
        /// For more information, see "COMDAT Sections (Object Only)."
        /// This is valid only for object files.</summary>
        Comdat = 0x00001000,

        /// <summary>Reserved for future use.</summary>
        Reserved2 = 0x00002000,

        /// <summary>Reserved for future use.</summary>
        MemoryPRotected = 0x00004000,

        /// <summary>Reserved for future use.</summary>
        NoDeferSpeculativeExceptions = 0x00004000,

        /// <summary>The section contains data referenced through the global pointer (GP). </summary>
        GpRelative = 0x00008000,

        /// <summary>Reserved for future use.</summary>
        FarData = 0x00008000,

        /// <summary>Reserved for future use.</summary>
        SysHeap = 0x00010000,

        /// <summary>Reserved for future use.</summary>
        Purgeable = 0x00020000,

        /// <summary>Reserved for future use.</summary>
        Memory16Bit = 0x00020000,

        /// <summary>Reserved for future use.</summary>
        MemoryLocked = 0x00040000,

        /// <summary>Reserved for future use.</summary>
        MemoryPreload = 0x00080000,

        /// <summary>Align data on a 1-byte boundary.
        /// Valid only for object files.</summary>
        Align1Byte = 0x00100000,

        /// <summary>Align data on a 2-byte boundary.
        /// Valid only for object files.</summary>
        Align2Bytes = 0x00200000,

        /// <summary>Align data on a 4-byte boundary.
        /// Valid only for object files.</summary>
        Align4Bytes = 0x00300000,

        /// <summary>Align data on an 8-byte boundary.
        /// Valid only for object files.</summary>
        Align8Bytes = 0x00400000,

        /// <summary>Align data on a 16-byte boundary.
        /// Valid only for object files.</summary>
        Align16Bytes = 0x00500000,

        /// <summary>Align data on a 32-byte boundary.
        /// Valid only for object files.</summary>
        Align32Bytes = 0x00600000,

        /// <summary>Align data on a 64-byte boundary.
        /// Valid only for object files.</summary>
        Align64Bytes = 0x00700000,

        /// <summary>Align data on a 128-byte boundary.
        /// Valid only for object files.</summary>
        Align128Bytes = 0x00800000,

        /// <summary>Align data on a 256-byte boundary.
        /// Valid only for object files.</summary>
        Align256Bytes = 0x00900000,

        /// <summary>Align data on a 512-byte boundary.
        /// Valid only for object files.</summary>
        Align512Bytes = 0x00A00000,

        /// <summary>Align data on a 1024-byte boundary.
        /// Valid only for object files.</summary>
        Align1KBytes = 0x00B00000,

        /// <summary>Align data on a 2048-byte boundary.
        /// Valid only for object files.</summary>
        Align2KBytes = 0x00C00000,

        /// <summary>Align data on a 4096-byte boundary.
        /// Valid only for object files.</summary>
        Align4KBytes = 0x00D00000,

        /// <summary>Align data on an 8192-byte boundary. Valid only for object files.</summary>
        Align8KBytes = 0x00E00000,

        /// <summary>Unused.</summary>
        AlignmentMask = 0x00F00000,

        /// <summary>The section contains extended relocations.</summary>
        ContainsExtendedRelocations = 0x01000000,

        /// <summary>The section can be discarded as needed.</summary>
        MemoryDiscardable = 0x02000000,

        /// <summary>The section cannot be cached.</summary>
        NotCached = 0x04000000,

        /// <summary>The section is not pageable.</summary>
        NotPageable = 0x08000000,

        /// <summary>The section can be shared in memory.</summary>
        Shared = 0x10000000,

        /// <summary>The section can be executed as code.</summary>
        Executable = 0x20000000,

        /// <summary>The section can be read.</summary>
        Readable = 0x40000000,

        /// <summary>The section can be written to.</summary>
        Writable = 0x80000000
    }

}
