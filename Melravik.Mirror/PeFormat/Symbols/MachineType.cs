/*
 * Processor type codes for debug symbol records. They are grouped by family in the high nibble,
 * such as 0x10 for MIPS and 0x60 for ARM, and several names alias one value.
 */
namespace Melravik.Mirror.PeFormat.Symbols
{
    public enum MachineType
    {
        Intel8080 = 0x0,
        Intel8086 = 0x1,
        Intel80286 = 0x2,
        Intel80386 = 0x3,
        Intel80486 = 0x4,
        IntelPentium = 0x5,
        IntelPentium2 = 0x6,
        /// <summary>
        /// IntelPentiumPro shares 0x6 with IntelPentium2, so ToString on 6 may give either name,
        /// and one switch cannot list both as cases.
        /// </summary>
        IntelPentiumPro = 0x6,
        IntelPentium3 = 0x7,
        Mips = 0x10,
        MipsR4000 = 0x10,
        Mips16 = 0x11,
        Mips32 = 0x12,
        Mips64 = 0x13,
        Mips1 = 0x14,
        Mips2 = 0x15,
        Mips3 = 0x16,
        Mips4 = 0x17,
        Mips5 = 0x18,
        Motorola68000 = 0x20,
        Motorola68010 = 0x21,
        Motorola68020 = 0x22,
        Motorola68030 = 0x23,
        Motorola68040 = 0x24,
        Alpha = 0x30,
        Alpha21064 = 0x30,
        Alpha21164 = 0x31,
        Alpha21164A = 0x32,
        Alpha21264 = 0x33,
        Alpha21364 = 0x34,
        CflPpc601 = 0x40,
        CflPpc603 = 0x41,
        CflPpc604 = 0x42,
        CflPpc620 = 0x43,
        CflPpcFP = 0x44,
        CfsSh3 = 0x50,
        CfsSh3E = 0x51,
        CfsSh3Dsp = 0x52,
        CfsSh4 = 0x53,
        CfsShMedia = 0x54,
        CflArm3 = 0x60,
        CflArm4 = 0x61,
        CflArm4T = 0x62,
        CflArm5 = 0x63,
        CflArm5T = 0x64,
        CflArm6 = 0x65,
        CflArmXmac = 0x66,
        CflArmWmmx = 0x67,
        CflOmni = 0x70,
        CflIa64 = 0x80,
        CflIa64_1 = 0x80,
        CflIa64_2 = 0x81,
        CflCee = 0x90,
        CflAM33 = 0xa0,
        CflM32R = 0xb0,
        CflTricore = 0xc0,
        CflX64 = 0xd0,
        /// <summary>
        /// CflX64 and CflAmd64 are both 0xd0, just as Mips, Alpha and CflIa64 each share a value
        /// with their first model.
        /// </summary>
        CflAmd64 = 0xd0,
        CflEbc = 0xe0,
        CflThumb = 0xf0
    }
}
