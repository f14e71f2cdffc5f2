/*
 * Single-bit flags for a managed image's CLI header, backed by uint and combinable bitwise.
 */
namespace Melravik.Mirror
{
  public enum CorImageFlags : uint
  {
    IlOnly = 0x00000001,
    Requires32Bit = 0x00000002,
    IlLibrary = 0x00000004,
    StrongNameSigned = 0x00000008,
    NativeEntryPoint = 0x00000010,
    TrackDebugData = 0x00010000,
  }
}
