/*
 * Names the one-byte codes that begin each element of a signature blob. SignatureReader switches
 * on them to learn how many more bytes make up a type, and compares peeked bytes against Sentinel,
 * Pinned, ByRef and the two custom-modifier codes.
 */
namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// The ELEMENT_TYPE_* codes of signatures and constants (ECMA-335 II.23.1.16).
    /// </summary>
    public enum SignatureElementType : byte
    {
        End = 0x00,
        Void = 0x01,
        Boolean = 0x02,
        Char = 0x03,
        SByte = 0x04,
        Byte = 0x05,
        Int16 = 0x06,
        UInt16 = 0x07,
        Int32 = 0x08,
        UInt32 = 0x09,
        Int64 = 0x0A,
        UInt64 = 0x0B,
        Single = 0x0C,
        Double = 0x0D,
        String = 0x0E,
        Ptr = 0x0F,
        ByRef = 0x10,
        ValueType = 0x11,
        Class = 0x12,
        Var = 0x13,
        Array = 0x14,
        GenericInst = 0x15,
        TypedByRef = 0x16,
        IntPtr = 0x18,
        UIntPtr = 0x19,
        FnPtr = 0x1B,
        Object = 0x1C,
        SzArray = 0x1D,
        MVar = 0x1E,
        CModReqd = 0x1F,
        CModOpt = 0x20,
        Internal = 0x21,
        Modifier = 0x40,
        /// <summary>
        /// A SENTINEL only appears between the parameters of a vararg method reference. The reader
        /// consumes it there and never parses it as a type.
        /// </summary>
        Sentinel = 0x41,
        Pinned = 0x45,
        Type = 0x50,
        Boxed = 0x51,
        Field = 0x53,
        Property = 0x54,
        Enum = 0x55
    }
}
