using System.ComponentModel;
using System.Linq;
using Melravik.Mirror.CliMetadata;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The header of the #~ stream, which holds the metadata tables (ECMA-335 II.24.2.6).
    /// </summary>
    [Description("Metadata tables header")]
    public class Cor20MetadataStreamHeader : PeHeaderStruct
    {
        /// <summary>
        /// Set by <see cref="PeModule"/> once the header is read; the serializer does not know
        /// positions.
        /// </summary>
        internal long dataOffset;

        [Category(PeModule.LayoutCategoryName)]
        public uint Reserved { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public SmallVersion Version { get; private set; }

        /// <summary>
        /// Index widths: bit 0x01 for #Strings, 0x02 for #GUID and 0x04 for #Blob indexes of four
        /// bytes; bit 0x40 marks an extra double word after the row counts.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public byte HeapSizes { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public byte Reserved2 { get; private set; }

        /// <summary>
        /// One bit per table present, bit n for table number n.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public ulong Valid { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ulong Sorted { get; private set; }

        /// <summary>
        /// The row count of each table present, in table number order.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(TableCount))]
        public uint[] Rows { get; private set; }

        public bool HasLargeStringHeap
        {
            get { return (HeapSizes & 0x01) != 0; }
        }

        public bool HasLargeGuidHeap
        {
            get { return (HeapSizes & 0x02) != 0; }
        }

        public bool HasLargeBlobHeap
        {
            get { return (HeapSizes & 0x04) != 0; }
        }

        /// <summary>
        /// The number of tables present: the bits set in <see cref="Valid"/>.
        /// </summary>
        public int TableCount
        {
            get { return TableNumbers.Length; }
        }

        /// <summary>
        /// The numbers of the tables present, ascending, in the order of <see cref="Rows"/>.
        /// </summary>
        public MetadataTableNumber[] TableNumbers
        {
            get { return Enumerable.Range(0, 64).Where(n => (Valid & (1UL << n)) != 0).Select(n => (MetadataTableNumber)n).ToArray(); }
        }

        /// <summary>
        /// The file offset of the first row of the first table.
        /// </summary>
        public long DataOffset
        {
            get { return dataOffset; }
        }
    }
}
