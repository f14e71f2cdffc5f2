using System;
using Melravik.Environment.Documents;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector
{
    /// <summary>
    /// The rows of one CLI metadata table, shown as a table named after it.
    /// </summary>
    internal class MetadataTableViewModel : TableViewModel
    {
        public MetadataTableViewModel(NavigationContext navigationContext, MetadataTable table)
            : base(navigationContext, UiString.FromString(table.Number.ToString()), GetRows(table))
        {
        }

        /// <summary>
        /// The rows as an array of the table's row type, so that the columns are that type's
        /// properties.
        /// </summary>
        private static Array GetRows(MetadataTable table)
        {
            Array rows = Array.CreateInstance(table.RowType, table.RowCount);
            for (int i = 0; i < rows.Length; i++)
                rows.SetValue(table.GetItem(i), i);
            return rows;
        }
    }
}
