/*
 * Packs decoded prefixes into fields: a segment override number in bits 0-3, size overrides in
 * bits 4-7, a branch hint in bits 8-11, lock and repeat values from bit 12, and the four REX bits
 * in bits 16-19.
 */
using System;
namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Defines bitfields for instruction prefixes.
    /// </summary>
    [Flags]
    public enum Prefixes
    {
        None = 0,
        AddressSizeOverride = 0x20,
        BranchHintMask = 0xf << 8,
        BranchNotTakenHint = 0x2 << 8,
        BranchTakenHint = 0x1 << 8,
        /// <summary>
        /// Segment overrides are the numbers 1 to 6 under SegmentOverrideMask, so only one fits at
        /// a time.
        /// </summary>
        CsSegmentOverride = 0x1,
        DsSegmentOverride = 0x3,
        EsSegmentOverride = 0x4,
        FsSegmentOverride = 0x5,
        GsSegmentOverride = 0x6,
        Lock = 0x1000,
        OperandSizeOverride = 0x10,
        Repe = 0x3 << 0xc,
        Repne = 0x2 << 0xc,
        Rex_b = 0x1 << RexShift,
        Rex_r = 0x4 << RexShift,
        Rex_w = 0x8 << RexShift,
        Rex_x = 0x2 << RexShift,
        RexMask = 0xf << RexShift,
        RexShift = 16,
        SegmentOverrideMask = 0xf,
        SizeOverrideMask = 0xf0,
        SsSegmentOverride = 0x2,
    }
}
