/*
 * Holds the PE32+ optional header as read from the file, with its properties in the field order of
 * IMAGE_OPTIONAL_HEADER64 and each tagged with a Category for display. It differs from the PE32
 * header only in the fields that grow to 64 bits. Through IOptionalHeader it presents the same
 * members as OptionalHeader32, with Version objects for the version pairs and long for the image
 * base and the stack and heap sizes. Callers can thus treat both header kinds alike.
 */
using System;
using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The PE32+ optional header (IMAGE_OPTIONAL_HEADER64): no BaseOfData, and a 64-bit image base
    /// and stack and heap sizes.
    /// </summary>
    [Description("Optional header (PE32+)")]
    public class OptionalHeader64 : PeHeaderStruct, IOptionalHeader
    {
        /// <summary>
        /// Size of the header with the usual sixteen data directory entries.
        /// </summary>
        public const int StructSize = 0xF0;

        /// <summary>
        /// 0x20B for PE32+.
        /// </summary>
        [Category(PeModule.PlatformCategoryName)]
        public ushort Magic { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public SmallVersion LinkerVersion { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfCode { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfInitializedData { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfUninitializedData { get; private set; }

        /// <summary>
        /// An RVA relative to ImageBase, not a file offset.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint AddressOfEntryPoint { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint BaseOfCode { get; private set; }

        /// <summary>
        /// Eight bytes starting at offset 0x18, where PE32 has BaseOfData and then a four-byte
        /// ImageBase, so SectionAlignment sits at 0x20 in both formats.
        /// </summary>
        [Category(PeModule.MemoryCategoryName)]
        public ulong ImageBase { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint SectionAlignment { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint FileAlignment { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MajorOperatingSystemVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MinorOperatingSystemVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MajorImageVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MinorImageVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MajorSubsystemVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MinorSubsystemVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public uint Win32VersionValue { get; private set; }

        /// <summary>
        /// Like SizeOfHeaders, this has a public setter, unlike most fields here.
        /// </summary>
        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfImage { get; set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint SizeOfHeaders { get; set; }

        [Category(PeModule.StateCategoryName)]
        public uint CheckSum { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public Subsystem Subsystem { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public DllCharacteristics DllCharacteristics { get; private set; }

        /// <summary>
        /// Each of these four sizes is four bytes wider than in PE32, which adds 16 bytes: 0xE0 +
        /// 0x10 gives StructSize 0xF0.
        /// </summary>
        [Category(PeModule.MemoryCategoryName)]
        public ulong SizeOfStackReserve { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public ulong SizeOfStackCommit { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public ulong SizeOfHeapReserve { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public ulong SizeOfHeapCommit { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public uint LoaderFlags { get; private set; }

        /// <summary>
        /// Sets the length of DataDirectory through the attribute below, so it must be read first.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint NumberOfRvaAndSizes { get; private set; }

        /// <summary>
        /// A header declaring fewer than sixteen entries reads only those, and is then shorter than
        /// StructSize.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(NumberOfRvaAndSizes))]
        public DataDirectoryEntry[] DataDirectory { get; private set; }

        /// <summary>
        /// Major 10 and minor 0 give Version 10.0.
        /// </summary>
        Version IOptionalHeader.OperatingSystemVersion
        {
            get { return new Version(MajorOperatingSystemVersion, MinorOperatingSystemVersion); }
        }

        Version IOptionalHeader.ImageVersion
        {
            get { return new Version(MajorImageVersion, MinorImageVersion); }
        }

        Version IOptionalHeader.SubsystemVersion
        {
            get { return new Version(MajorSubsystemVersion, MinorSubsystemVersion); }
        }

        long IOptionalHeader.ImageBase
        {
            // The cast from ulong to long keeps the bits, so an image base of 2^63 or more comes
            // out negative.
            get { return (long)ImageBase; }
        }

        long IOptionalHeader.SizeOfStackReserve
        {
            // The same bit-preserving cast applies to each stack and heap size below.
            get { return (long)SizeOfStackReserve; }
        }

        long IOptionalHeader.SizeOfStackCommit
        {
            get { return (long)SizeOfStackCommit; }
        }

        long IOptionalHeader.SizeOfHeapReserve
        {
            get { return (long)SizeOfHeapReserve; }
        }

        long IOptionalHeader.SizeOfHeapCommit
        {
            get { return (long)SizeOfHeapCommit; }
        }
    }
}
