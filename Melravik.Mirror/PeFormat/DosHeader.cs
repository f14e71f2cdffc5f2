/*
 * Models the 64-byte MS-DOS header as properties with private setters, grouped by Category for
 * display. The two reserved word arrays get their fixed counts from private computed properties
 * instead of from fields in the file. Sizes add up to 64 bytes: 14 leading words, 4 reserved
 * words, 2 OEM words, 10 reserved words and the final double word. IsMagicValid checks only the
 * signature.
 */
using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The 64-byte MS-DOS header at the start of every image (IMAGE_DOS_HEADER).
    /// </summary>
    [Description("DOS header")]
    public class DosHeader : PeHeaderStruct
    {
        /// <summary>
        /// "MZ" read as a little-endian word.
        /// </summary>
        public const ushort DosSignature = 0x5A4D;

        /// <summary>
        /// IsMagicValid is false for any value other than DosSignature.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public ushort Magic { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort BytesOnLastPage { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort PagesInFile { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort Relocations { get; private set; }

        /// <summary>
        /// Counted in 16-byte paragraphs.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public ushort HeaderParagraphs { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public ushort MinimumExtraParagraphs { get; private set; }

        [Category(PeModule.MemoryCategoryName)]
        public ushort MaximumExtraParagraphs { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public ushort InitialSs { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public ushort InitialSp { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public ushort Checksum { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public ushort InitialIp { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public ushort InitialCs { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort RelocationTableOffset { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort OverlayNumber { get; private set; }

        /// <summary>
        /// Four words, at offsets 0x1C to 0x23, after the 14 leading words (28 bytes).
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(ReservedLength))]
        public ushort[] Reserved { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort OemId { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort OemInfo { get; private set; }

        /// <summary>
        /// Ten words, at offsets 0x28 to 0x3B, so NewExeHeaderOffset lands at 0x3C.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(Reserved2Length))]
        public ushort[] Reserved2 { get; private set; }

        /// <summary>
        /// File offset of the PE signature; zero in a plain MS-DOS program.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint NewExeHeaderOffset { get; private set; }

        public bool IsMagicValid
        {
            get { return Magic == DosSignature; }
        }

        /// <summary>
        /// A constant 4 named through nameof by Reserved, so the array length never depends on file
        /// contents.
        /// </summary>
        private int ReservedLength
        {
            get { return 4; }
        }

        /// <summary>
        /// A constant 10 named by Reserved2: 20 bytes, which ends the header at 64 with the final
        /// double word.
        /// </summary>
        private int Reserved2Length
        {
            get { return 10; }
        }
    }
}
