using System;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Defines values for the IA-32 status register flags bits.
    /// </summary>
    [Flags]
    public enum Eflags
    {
        /// <summary>
        /// Represents the value of the highest bit of the result of a computation.
        /// </summary>
        Sign = 128,
        /// <summary>
        /// Values are EFLAGS bit positions; for example, AlwaysOn is bit 1. IoPrivilegeLevelMask
        /// covers bits 12 and 13, which together hold a level from 0 to 3.
        /// </summary>
        AlignmentCheck = 262144,
        AlwaysOn = 2,
        AuxCarry = 16,
        Carry = 1,
        Direction = 1024,
        Id = 2097152,
        InterruptEnable = 512,
        IoPrivilegeLevelMask = 4096 | 8192,
        NestedTask = 16384,
        Overflow = 2048,
        Parity = 4,
        Resume = 65536,
        Trap = 256,
        Virtual8086 = 131072,
        VirtualInterrupt = 524288,
        VirtualInterruptPending = 1048576,
        Zero = 64
    }
}
