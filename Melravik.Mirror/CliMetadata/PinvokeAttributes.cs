using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// The flags of an ImplMap row, how a P/Invoke call is made (ECMA-335 II.23.1.8).
    /// </summary>
    [Flags]
    public enum PinvokeAttributes : short
    {
        None = 0,
        NoMangle = 0x0001,
        CharSetAnsi = 0x0002,
        CharSetUnicode = 0x0004,
        CharSetMask = 0x0006,
        SupportsLastError = 0x0040,
        CallConvWinapi = 0x0100,
        CallConvCdecl = 0x0200,
        CallConvStdcall = 0x0300,
        CallConvThiscall = 0x0400,
        CallConvFastcall = 0x0500,
        CallConvMask = 0x0700
    }
}
