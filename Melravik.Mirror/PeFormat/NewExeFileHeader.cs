using System;
using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The PE signature and the COFF file header that follows it (IMAGE_FILE_HEADER).
    /// </summary>
    [Description("PE file header")]
    public class NewExeFileHeader : PeHeaderStruct
    {
        /// <summary>
        /// "PE\0\0" read as a little-endian double word.
        /// </summary>
        public const uint PeSignature = 0x00004550;

        /// <summary>
        /// TimeDateStamp counts seconds from this moment.
        /// </summary>
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [Category(PeModule.LayoutCategoryName)]
        public uint Signature { get; private set; }

        /// <summary>
        /// The target machine, an IMAGE_FILE_MACHINE_* value such as 0x14C (i386) or 0x8664 (x64).
        /// </summary>
        [Category(PeModule.PlatformCategoryName)]
        public ushort Machine { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort NumberOfSections { get; private set; }

        [Category(PeModule.StateCategoryName)]
        [TypeConverter(typeof(TimeDateStampConverter))]
        public uint TimeDateStamp { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint PointerToSymbolTable { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint NumberOfSymbols { get; private set; }

        /// <summary>
        /// 0xE0 for PE32 and 0xF0 for PE32+, with the usual sixteen data directory entries.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public ushort SizeOfOptionalHeader { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public FileCharacteristics Characteristics { get; private set; }
    }
}
