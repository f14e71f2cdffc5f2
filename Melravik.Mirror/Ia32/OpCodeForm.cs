using System;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Designates the structure of the opcode of an IA-32 instruction.
    /// </summary>
    [Flags]
    public enum OpCodeForm
    {
        /// <summary>
        /// RegExtension includes ModRM's bit, and Immediate and CodeOffset share one value. Test
        /// these by equality rather than HasFlag.
        /// </summary>
        Normal = 0,
        RegCode = 1,
        ModRM = 2,
        RegExtension = 2 + 4,
        Immediate = 0x40 | 0x20 | 4,
        CodeOffset = 0x40 | 0x20 | 4
    }
}
