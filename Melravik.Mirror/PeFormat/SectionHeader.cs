using System;
using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// One 40-byte entry of the section table (IMAGE_SECTION_HEADER).
    /// </summary>
    [Description("Section header")]
    public class SectionHeader : PeHeaderStruct
    {
        /// <summary>
        /// Up to eight ASCII characters, without the zero padding.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(NameLength))]
        public string Name { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint VirtualSize { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public uint VirtualAddress { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint SizeOfRawData { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint PointerToRawData { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint PointerToRelocations { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint PointerToLinenumbers { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort NumberOfRelocations { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort NumberOfLinenumbers { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public SectionCharacteristics Characteristics { get; private set; }

        private int NameLength
        {
            get { return 8; }
        }

        /// <summary>
        /// Tells whether the RVA falls in the section's memory: from VirtualAddress up to the larger
        /// of VirtualSize and SizeOfRawData.
        /// </summary>
        public bool Contains(uint rva)
        {
            return rva >= VirtualAddress && rva - VirtualAddress < Math.Max(VirtualSize, SizeOfRawData);
        }
    }
}
