using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Represents the base class for a metadata table.
    /// </summary>
    public abstract class MetadataTable
    {
        #region Public Abstract Properties

        /// <summary>
        /// Gets the item type.
        /// </summary>
        public abstract Type RowType { get; }

        /// <summary>
        /// Gets the number of items currently in the table.
        /// </summary>
        public abstract int RowCount { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Populates the table with the specified number of rows.
        /// </summary>
        /// <param name="rows">
        /// The number of rows with which to populate the table.
        /// </param>
        public abstract void Populate(int rows);

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// <param name="index">
        /// The index to retrieve.
        /// </param>
        /// <returns>
        /// The item at the specified index.
        /// </returns>
        public abstract object GetItem(int index);

        #endregion

        #region Family Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataTable"/> class.
        /// </summary>
        /// <param name="number">
        /// The number corresponding to this table.
        /// </param>
        protected MetadataTable(MetadataTableNumber number)
        {
            // Number is set only here and has a private setter, so a table keeps its identity for
            // its whole lifetime. MetadataReader.ReadTable builds its column reader from RowType
            // and fills existing rows through GetItem rather than adding them, so Populate must
            // have created RowCount rows first.
            Number = number;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the identifier for this table.
        /// </summary>
        public MetadataTableNumber Number { get; private set; }

        #endregion
    }
}
