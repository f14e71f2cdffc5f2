using System;

namespace Melravik.Mirror
{
  /// <summary>
  /// <para>Characteristics flags of an image file.</para>  
  /// </summary>  
  [Flags]
  public enum FileCharacteristics : ushort
  {
    /// <summary>
    /// Image only, Windows CE, and Microsoft Windows NT and later.
    /// This indicates that the file does not contain base relocations
    /// and must therefore be loaded at its preferred base address.
    /// If the base address is not available, the loader reports an error.
    /// The default behavior of the linker is to strip base
    /// relocations from executable (EXE) files.
    /// </summary>
    RelocationsStripped = 0x0001,

    /// <summary>
    /// Image only. This indicates that the image file is valid and can be run.
    /// If this flag is not set, it indicates a linker error.
    /// </summary>
    ExecutableImage = 0x0002,

    /// <summary>
    /// COFF line numbers have been removed. This flag is deprecated and
    /// should be zero.
    /// </summary>
    LineNumbersStripped = 0x0004,

    /// <summary>
    /// COFF symbol table entries for local symbols have been removed.
    /// This flag is deprecated and should be zero.
    /// </summary>
    LocalSymbolsStripped = 0x0008,

    /// <summary>
    /// Obsolete. Aggressively trim working set.
    /// This flag is deprecated for Windows 2000 and later and must be zero.
    /// </summary>
    AggressivelyTrimWorkingSet = 0x0010,

    /// <summary>
    /// Application can handle > 2-GB addresses.
    /// </summary>
    LargeAddressAware = 0x0020,

    /// <summary>
    /// Little endian: the LSB precedes the MSB in memory. This flag is deprecated and should be zero.
    /// </summary>
    BytesReversedLow = 0x0080,

    /// <summary>
    /// Machine is based on a 32-bit-word architecture.
    /// </summary>
    Machine32Bit = 0x0100,

    /// <summary>
    /// Debugging information is removed from the image file.
    /// </summary>
    DebugInfoStripped = 0x0200,

    /// <summary>
    /// If the image is on removable media, fully load it and copy it to the swap file.
    /// </summary>
    RunFromSwap_RemovableMedia = 0x0400,

    /// <summary>
    /// If the image is on network media, fully load it and copy it to the swap file.
    /// </summary>
    RunFromSwap_Network = 0x0800,

    /// <summary>
    /// The image file is a system file, not a user program.
    /// </summary>
    SystemFile = 0x1000,

    /// <summary>
    /// The image file is a dynamic-link library (DLL).
    /// Such files cannot be run directly.
    /// </summary>
    DynamicLinkLibrary = 0x2000,

    /// <summary>
    /// The file should be run only on a uniprocessor computer.
    /// </summary>
    UniprocessorSystemOnly = 0x4000,

    /// <summary>
    /// Big endian: the MSB precedes the LSB in memory. This flag is deprecated and should be zero.
    /// </summary>
    BytesReversedHigh = 0x8000
  }
}
