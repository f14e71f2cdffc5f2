using System;
using System.IO;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Represents the reader for a .NET metadata stream.
    /// </summary>
    /// <remarks>
    /// .NET metadata streams, as defined in Partition II: Metadata Definition and Semantics, consist
    /// of a sequence of metadata tables.  Because each table is self-describing, metadata
    /// readers must support a variable number of rows of varying size according to the type
    /// of table.  Metadata tables vary widely in their representation, so that a generic
    /// reading algorithm is difficult at best.
    /// </remarks>
    internal class MetadataReader
    {
        #region Fields

        /// <summary>
        /// Gets or sets the stream being read.
        /// </summary>
        public Stream Stream { get; private set; }

        /// <summary>
        /// Gets or sets the metadata container being read.
        /// </summary>
        public MetadataContainer Container { get; private set; }

        /// <summary>
        /// Gets or sets the binary reader.
        /// </summary>
        public BinaryReader BinaryReader { get; private set; }

        /// <summary>
        /// Gets the options that say how invalid indexes are treated.
        /// </summary>
        public MetadataReaderOptions Options { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataReader"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream containing the metadata to read.
        /// </param>
        /// <param name="container">
        /// The container corresponding to the stream.
        /// </param>
        /// <param name="options">
        /// With <see cref="MetadataReaderOptions.AllowInvalidIndex"/>, index columns that point past
        /// their table are kept as read instead of failing the read.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="stream"/> is <b>null</b>.</para>
        /// <para> -or- </para>
        /// <para><paramref name="container"/> is <b>null</b>.</para>
        /// </exception>
        public MetadataReader(Stream stream, MetadataContainer container, MetadataReaderOptions options)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (container == null) throw new ArgumentNullException("container");
            Stream = stream;
            Container = container;
            Options = options;
            // Every Read* helper goes through this one reader, so each call moves the shared
            // stream position. Columns must therefore be read in their on-disk order. BinaryReader
            // decodes little-endian values.
            BinaryReader = new BinaryReader(stream);
        }

        #endregion

        #region Family Methods

        /// <summary>
        /// Builds one delegate that fills a row of the table's row type. ReadTable builds it once
        /// and reuses it for every row.
        /// </summary>
        private Action<MetadataReader, MetadataRow> GetRowReaderDelegate(MetadataTable table)
        {
            if (table == null) throw new ArgumentNullException("table");
            Type rowType = table.RowType;
            MetadataRowReaderBuilder builder = new MetadataRowReaderBuilder(Container, rowType);

            // For each property, determine how to read it
            var properties = rowType.GetProperties();
            // Each property becomes one column read. Since every read advances the stream, the
            // builder puts them in declaration order, which matches the table's column layout.
            foreach (var property in properties) builder.ReadProperty(property);
            return builder.GetDelegate();
        }

        #endregion

        #region Internal Static Methods

        internal static StringRef ReadShortStringRef(MetadataReader reader)
        {
            // Short form: a 2-byte heap index, zero-extended into the range 0 to 65535. The long
            // forms read 4 bytes instead, and the caller picks the form that fits the heap's index
            // width.
            // The references are resolved only when read, so no heap is touched here.
            int index = reader.BinaryReader.ReadUInt16();
            return new StringRef(index, reader.Container);
        }

        internal static StringRef ReadLongStringRef(MetadataReader reader)
        {
            int index = reader.BinaryReader.ReadInt32();
            return new StringRef(index, reader.Container);
        }

        internal static BlobRef ReadShortBlobRef(MetadataReader reader)
        {
            int index = reader.BinaryReader.ReadUInt16();
            return new BlobRef(index, reader.Container);
        }

        internal static BlobRef ReadLongBlobRef(MetadataReader reader)
        {
            int index = reader.BinaryReader.ReadInt32();
            return new BlobRef(index, reader.Container);
        }

        internal static SignatureRef ReadShortSignatureRef(MetadataReader reader, SignatureKind kind)
        {
            int index = reader.BinaryReader.ReadUInt16();
            return new SignatureRef(index, reader.Container, kind);
        }

        internal static SignatureRef ReadLongSignatureRef(MetadataReader reader, SignatureKind kind)
        {
            int index = reader.BinaryReader.ReadInt32();
            return new SignatureRef(index, reader.Container, kind);
        }

        internal static GuidRef ReadShortGuidRef(MetadataReader reader)
        {
            int index = reader.BinaryReader.ReadUInt16();
            Guid value = reader.Container.GetGuid(index);
            return new GuidRef(index, value);
        }

        internal static GuidRef ReadLongGuidRef(MetadataReader reader)
        {
            int index = reader.BinaryReader.ReadInt32();
            Guid value = reader.Container.GetGuid(index);
            return new GuidRef(index, value);
        }

        internal static CodedIndex ReadShortIndex(MetadataReader reader,
            MetadataTableNumber tableNumber)
        {
            // A plain index into one known table. There are no tag bits, so the whole value is the
            // row index.
            int index = reader.BinaryReader.ReadUInt16();
            return reader.CheckIndex(new CodedIndex(tableNumber, index));
        }

        internal static CodedIndex ReadLongIndex(MetadataReader reader,
            MetadataTableNumber tableNumber)
        {
            int index = reader.BinaryReader.ReadInt32();
            return reader.CheckIndex(new CodedIndex(tableNumber, index));
        }

        internal static CodedIndex ReadShortIndex(MetadataReader reader,
            CodedIndexType indexType)
        {
            // A coded index packs the target table and the row into one value. FromRawValue
            // decodes it according to the given kind.
            int rawValue = reader.BinaryReader.ReadUInt16();
            return reader.CheckIndex(CodedIndex.FromRawValue(rawValue, indexType));
        }

        internal static CodedIndex ReadLongIndex(MetadataReader reader,
            CodedIndexType indexType)
        {
            int rawValue = reader.BinaryReader.ReadInt32();
            return reader.CheckIndex(CodedIndex.FromRawValue(rawValue, indexType));
        }

        /// <summary>
        /// Fails on an index past its table, unless the options allow it. A list column may point
        /// one past the end of its table, which means an empty list.
        /// </summary>
        private CodedIndex CheckIndex(CodedIndex index)
        {
            if ((Options & MetadataReaderOptions.AllowInvalidIndex) == 0 && !index.IsNull &&
                (Container.GetTable(index.TableNumber) == null || index.RowNumber > Container.GetRowCount(index.TableNumber) + 1))
                throw new BadImageFormatException("Invalid metadata index " + index);
            return index;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the table's existing rows in place, starting at the current stream position.
        /// Populate must already have created the rows, and the stream must sit at the table's
        /// first row.
        /// </summary>
        public void ReadTable(MetadataTable table)
        {
            if (table == null) throw new ArgumentNullException("table");
            Action<MetadataReader, MetadataRow> rowReader = GetRowReaderDelegate(table);
            int rowCount = table.RowCount;
            for (int i = 0; i < rowCount; i++)
            {
                // Rows are read strictly in index order because the stream position carries over
                // from one row to the next. With zero rows nothing is read.
                var row = (MetadataRow)table.GetItem(i);
                rowReader(this, row);
            }
        }

        private object ReadPrimitive(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            var reader = new BinaryReader(Stream);
            object value = null;
            // Only Int16, Int32 and Byte are handled; any other type throws
            // InvalidOperationException.
            if (type == typeof(Int16))
            {
                value = reader.ReadInt16();
            }
            else if (type == typeof(Int32))
            {
                value = reader.ReadInt32();
            }
            else if (type == typeof(Byte))
            {
                value = reader.ReadByte();
            }
            else
            {
                throw new InvalidOperationException();
            }

            return value;
        }

        #endregion
    }
}
