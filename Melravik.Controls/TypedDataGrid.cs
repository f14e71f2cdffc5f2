using Melravik.Converters;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melravik.Controls
{
    public class TypedDataGrid : DataGrid
    {
        static TypedDataGrid()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TypedDataGrid), new FrameworkPropertyMetadata(typeof(TypedDataGrid)));
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            var dataColumn = e.Column as DataGridBoundColumn;
            var descriptor = e.PropertyDescriptor as PropertyDescriptor;
            if (dataColumn != null && descriptor != null)
            {
                if (!descriptor.IsBrowsable)
                {
                    // Cancelling drops the column, so the header and converter steps are skipped.
                    e.Cancel = true;
                }
                else
                {
                    dataColumn.Header = descriptor.DisplayName;    
                    if (descriptor.Converter != null)
                    {
                        // Only a plain Binding can take the converter, and any other binding type
                        // is left as it is.
                        var binding = dataColumn.Binding as Binding;
                        if (binding != null)
                        {
                            binding.Converter = new PropertyValueConverter(descriptor.Converter);
                        }
                    }
                }
            }
            // Runs for every column, cancelled or not, so AutoGeneratingColumn handlers see the
            // adjusted column.
            base.OnAutoGeneratingColumn(e);
        }
    }
}
