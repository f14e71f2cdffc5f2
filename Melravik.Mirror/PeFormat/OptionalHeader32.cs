/*
 * Holds the PE32 optional header as read from the file, with its properties in the field order of
 * IMAGE_OPTIONAL_HEADER32 and each tagged with a Category for display. The explicit
 * IOptionalHeader members give the same view that the PE32+ header gives. Pairs of major and minor
 * words become Version objects, and the 32-bit image base and stack and heap sizes widen to long.
 * Code holding an IOptionalHeader can therefore read either header without knowing its width.
 */
using System;
using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The PE32 optional header (IMAGE_OPTIONAL_HEADER32). The raw fields are read as stored;
    /// <see cref="IOptionalHeader"/> views them as versions and 64-bit values.
    /// </summary>
    [Description("Optional header (PE32)")]
    public class OptionalHeader32 : PeHeaderStruct, IOptionalHeader
    {
        /// <summary>
        /// Size of the header with the usual sixteen data directory entries.
        /// </summary>
        public const int StructSize = 0xE0;

        /// <summary>
        /// 0x10B for PE32.
        /// </summary>
        [Category(PeModule.PlatformCategoryName)]
        public ushort Magic { get; private set; }

        /// <summary>
        /// Stands in the place of the two one-byte major and minor linker version fields.
        /// </summary>
        [Category(PeModule.PlatformCategoryName)]
        public SmallVersion LinkerVersion { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfCode { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfInitializedData { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfUninitializedData { get; private set; }

        /// <summary>
        /// An RVA, not a file offset; the PE format allows zero when there is no entry point.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint AddressOfEntryPoint { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint BaseOfCode { get; private set; }

        /// <summary>
        /// PE32 only: in PE32+ these four bytes become the upper half of an eight-byte ImageBase,
        /// so the fields that follow stay at the same offsets.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint BaseOfData { get; private set; }

        /// <summary>
        /// The preferred load address; every RVA in the image is relative to wherever the image
        /// actually loads.
        /// </summary>
        [Category(PeModule.MemoryCategoryName)]
        public uint ImageBase { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint SectionAlignment { get; private set; }

        /// <summary>
        /// The PE format requires SectionAlignment to be at least FileAlignment.
        /// </summary>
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
        /// Unlike most fields, this one and SizeOfHeaders have public setters, so code outside the
        /// class can change them after reading.
        /// </summary>
        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfImage { get; set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint SizeOfHeaders { get; set; }

        /// <summary>
        /// Kept as read; nothing in this class computes or checks it.
        /// </summary>
        [Category(PeModule.StateCategoryName)]
        public uint CheckSum { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public Subsystem Subsystem { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public DllCharacteristics DllCharacteristics { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfStackReserve { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfStackCommit { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfHeapReserve { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint SizeOfHeapCommit { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public uint LoaderFlags { get; private set; }

        /// <summary>
        /// Gives the length of DataDirectory through the SerializedArray attribute below, so it
        /// must come before the array.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint NumberOfRvaAndSizes { get; private set; }

        /// <summary>
        /// The length comes from NumberOfRvaAndSizes rather than a fixed sixteen, so a header
        /// declaring fewer entries reads only those, and StructSize then overstates its size.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(NumberOfRvaAndSizes))]
        public DataDirectoryEntry[] DataDirectory { get; private set; }

        /// <summary>
        /// Major 6 and minor 1 give Version 6.1.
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
            // A uint always fits in long, so the value keeps its sign: 0x00400000 gives 4194304.
            get { return ImageBase; }
        }

        long IOptionalHeader.SizeOfStackReserve
        {
            // The same lossless widening applies to the stack and heap sizes below.
            get { return SizeOfStackReserve; }
        }

        long IOptionalHeader.SizeOfStackCommit
        {
            get { return SizeOfStackCommit; }
        }

        long IOptionalHeader.SizeOfHeapReserve
        {
            get { return SizeOfHeapReserve; }
        }

        long IOptionalHeader.SizeOfHeapCommit
        {
            get { return SizeOfHeapCommit; }
        }
    }
}
