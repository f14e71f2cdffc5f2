using System;

namespace Melravik.Mirror
{
  /// <summary>
  /// <para>Only the following characteristics flags are supported in Windows today. Flags that are not
  /// IMAGE_DLLCHARACTERISTICS_HIGH_ENTROPY_VA and are not listed below are defined, but ignored by all
  /// current versions of the Windows image loader.</para>
  /// </summary>
  /// <remarks>
  /// <para>For details, <seealso
  /// href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms680339"/>.</para>
  /// </remarks>
  [Flags]
  public enum DllCharacteristics : ushort
  {
    /// <summary>
    /// The DLL can be relocated at load time.
    /// </summary>
    DynamicBase = 0x0040,

    /// <summary>
    /// Code integrity checks are forced. If you set this flag and a section contains only uninitialized data, set
    /// the PointerToRawData member of IMAGE_SECTION_HEADER for that section to zero; otherwise, the image will
    /// fail to load because the digital signature cannot be verified.
    /// </summary>
    ForceIntegrity = 0x0080,

    /// <summary>
    /// The image is compatible with data execution prevention (DEP).
    /// </summary>
    NxCompatible = 0x0100,

    /// <summary>
    /// The image is isolation aware, but do not isolate the image.
    /// </summary>
    NoIsolation = 0x0200,

    /// <summary>
    /// The image does not use structured exception handling (SEH). No handlers can be called in this image.
    /// </summary>
    NoStructuredExceptionHandling = 0x0400,

    /// <summary>
    /// Do not bind the image.
    /// </summary>
    NoBind = 0x0800,

    /// <summary>
    /// Reserved.
    /// </summary>
    Reserved1 = 0x1000,

    /// <summary>
    /// A WDM driver.
    /// </summary>
    UsesWdm = 0x2000,

    /// <summary>
    /// Reserved.
    /// </summary>
    Reserved2 = 0x4000,

    /// <summary>
    /// The image is terminal server aware.
    /// </summary>
    TerminalServerAware = 0x8000,

    /// <summary>
    /// These four hold the low bits 0x0001 to 0x0008, under DynamicBase. Listing them last changes
    /// no value because every member is set explicitly, so 0x0041 reads as DynamicBase plus
    /// LibraryProcessInit.
    /// </summary>
    LibraryProcessInit = 0x0001,

    /// <summary>
    /// Enum.Parse and ToString use this exact spelling, so renaming the member changes which text
    /// parses and what is shown.
    /// </summary>
    LibraryPRocessTerm = 0x0002,

    LibraryThreadInit = 0x0004,

    LibraryThreadTerm = 0x0008
  }
}
