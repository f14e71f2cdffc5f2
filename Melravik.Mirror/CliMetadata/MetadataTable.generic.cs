using System;
using System.Collections;
using System.Collections.Generic;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A metadata table whose rows are <typeparamref name="TRow"/> objects, filled in place by the
    /// reader after <see cref="Populate"/> has created them.
    /// </summary>
    public class MetadataTable<TRow> : MetadataTable, IEnumerable<TRow>
        where TRow : MetadataRow, new()
    {
        private TRow[] rows = new TRow[0];

        public MetadataTable(MetadataTableNumber number)
            : base(number)
        {
        }

        public override Type RowType
        {
            get { return typeof(TRow); }
        }

        public override int RowCount
        {
            get { return rows.Length; }
        }

        /// <summary>
        /// The rows in row order; row number n is at index n − 1.
        /// </summary>
        public IList<TRow> Rows
        {
            get { return rows; }
        }

        /// <summary>
        /// The row at a zero-based index.
        /// </summary>
        public TRow this[int index]
        {
            get { return rows[index]; }
        }

        public override void Populate(int rows)
        {
            var newRows = new TRow[rows];
            for (var i = 0; i < rows; i++)
                newRows[i] = new TRow();
            this.rows = newRows;
        }

        public override object GetItem(int index)
        {
            return rows[index];
        }

        public IEnumerator<TRow> GetEnumerator()
        {
            return ((IEnumerable<TRow>)rows).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
