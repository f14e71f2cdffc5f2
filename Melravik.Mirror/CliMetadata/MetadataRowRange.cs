using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A run of consecutive rows of one table, such as the methods of a type. Row numbers count
    /// from 1; an empty run has a row count of 0.
    /// </summary>
    public class MetadataRowRange<TRow>
        where TRow : MetadataRow, new()
    {
        private readonly MetadataTable<TRow> table;

        public MetadataRowRange(MetadataTable<TRow> table, int firstRowNumber, int rowCount)
        {
            if (table == null) throw new ArgumentNullException("table");
            this.table = table;
            this.FirstRowNumber = firstRowNumber;
            this.RowCount = rowCount;
        }

        public int FirstRowNumber { get; private set; }

        public int RowCount { get; private set; }

        /// <summary>
        /// Returns the rows of the run, in row order.
        /// </summary>
        public TRow[] GetRows()
        {
            var rows = new TRow[this.RowCount];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = this.table[this.FirstRowNumber - 1 + i];
            return rows;
        }
    }
}
