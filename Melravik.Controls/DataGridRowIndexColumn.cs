/*
 * Read-only DataGrid column that shows each row's one-based position in the grid's ItemsSource in
 * a silver, right-aligned text block.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melravik.Controls
{
    public class DataGridRowIndexColumn : DataGridColumn
    {
        public DataGridRowIndexColumn()
        {
            Header = "#";
        }

        /// <summary>
        /// Works only when ItemsSource implements IList. IndexOf searches from the start, so an
        /// item listed twice shows its first position, and an item that is not found gets no
        /// element. For example, the item at index 0 shows 1.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var itemsSource = DataGridOwner.ItemsSource as IList;
            if (itemsSource != null)
            {
                var index = itemsSource.IndexOf(dataItem);
                if (index >= 0)
                {
                    var block =  new TextBlock
                    {
                        Text = (index + 1).ToString(),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Background = Brushes.Silver
                    };
                    return block;
                }
            }
            return null;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // No editor is built for this column.
            return null;
        }
    }
}
