using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// The role of a method in a property or event (ECMA-335 II.23.1.12).
    /// </summary>
    [Flags]
    public enum MethodSemanticsAttributes
    {
        None = 0,
        Setter = 0x0001,
        Getter = 0x0002,
        Other = 0x0004,
        AddOn = 0x0008,
        RemoveOn = 0x0010,
        Raise = 0x0020
    }
}
