/*
 * Exposes the fields of a PE optional header for both the PE32 and PE32+ layouts. Image base and
 * stack and heap sizes are long, so they hold the 64-bit PE32+ values as well as 32-bit ones. Only
 * SizeOfImage and SizeOfHeaders can be set.
 */
using System;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Defines a threshold interface for optional headers.
    /// </summary>
    public interface IOptionalHeader
    {
        /// <summary>
        /// The magic value is 0x10B for a PE32 header and 0x20B for PE32+.
        /// </summary>
        ushort Magic { get; }
        SmallVersion LinkerVersion { get; }
        uint SizeOfCode { get; }
        uint SizeOfInitializedData { get; }
        uint SizeOfUninitializedData { get; }
        uint AddressOfEntryPoint { get; }
        uint BaseOfCode { get; }
        long ImageBase { get; }
        uint SectionAlignment { get; }
        uint FileAlignment { get; }
        Version OperatingSystemVersion { get; }
        Version ImageVersion { get; }
        Version SubsystemVersion { get; }
        uint Win32VersionValue { get; }
        uint SizeOfImage { get; set; }
        uint SizeOfHeaders { get; set; }
        uint CheckSum { get; }
        Subsystem Subsystem { get; }
        DllCharacteristics DllCharacteristics { get; }
        long SizeOfStackReserve { get; }
        long SizeOfStackCommit { get; }
        long SizeOfHeapReserve { get; }
        long SizeOfHeapCommit { get; }
        uint LoaderFlags { get; }
        uint NumberOfRvaAndSizes { get; }
        DataDirectoryEntry[] DataDirectory { get; }
    }
}
