/*
 * A WPF user control and its view model show a table object in a detail view and export it to a
 * file. The view model gets the table and its name at construction, adds a row count when the
 * table is an IList, and exposes ExportCommand, which runs Export. Export asks for a file name and
 * format and turns the table into an IList. It takes columns from ITypedList or from the first
 * item's properties. It then writes XML itself or passes tab- or comma-delimited output to
 * ExportTabularFile, which escapes cells through QuoteField.
 */
namespace Melravik.PeInspector
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Xml;

    using Melravik;
    using Melravik.Environment;
    using Melravik.Environment.Documents;
    using Melravik.Environment.Services;

    public partial class TableView : UserControl
    {
        public TableView()
        {
            this.InitializeComponent();
        }
    }

    [ViewTypeAttribute(typeof(TableView))]
    class TableViewModel : DetailViewModel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        object table;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string tableName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ICommand exportCommand;

        public object Table
        {
            get
            {
                return this.table;
            }
            private set
            {
                this.table = value;
            }
        }

        public string TableName
        {
            get
            {
                return this.tableName;
            }
            private set
            {
                this.tableName = value;
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                return this.exportCommand;
            }
            private set
            {
                this.exportCommand = value;
            }
        }

        /// <summary>
        /// A null table throws before any state is set. The name is cast to string so Export can
        /// use it as the default file name. Only tables that implement IList get a row count: 12
        /// rows add a summary detail showing "12". A table that is only an IListSource gets no
        /// count here, although Export unwraps it.
        /// </summary>
        public TableViewModel(NavigationContext navigationContext, UiString tableName, object table)
            : base(navigationContext, null, tableName)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            this.Table = table;
            this.TableName = (string)tableName;

            this.ExportCommand = new DelegatedCommand(this.Export, null);

            var list = table as IList;
            if (list != null)
            {
                this.Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.RowCountLabel), UiString.FromString(list.Count.ToString())));
            }
        }

        public void Export()
        {
            var ui = EnvironmentServices.UiService;

            var options = new FileDialogOptions
            {
                InitialFileName = this.TableName,
                Title = UiString.FromString(Messages.ExportTitle),
                FileTypes = new[] {
                    FileTypes.TabDelimitedFileType,
                    FileTypes.CsvFileType,
                    FileTypes.XmlFileType
                },
                SelectedFileType = FileTypes.TabDelimitedFileType,
            };

            // A null result means the dialog was cancelled, and no file is created.
            var fileName = ui.ShowSaveFileDialog(options);
            if (fileName != null)
            {
                IList list;

                // IListSource is checked before IList. Anything else is wrapped in a one-element
                // array, so a single object exports as one row.
                var listSource = this.Table as IListSource;
                if (listSource != null)
                    list = listSource.GetList();
                else
                    list = this.Table as IList ?? new object[] { this.Table };

                // Get the properties
                var typedList = list as ITypedList;
                PropertyDescriptorCollection properties = null;
                // Columns come from the list's ITypedList schema when it has one. Otherwise they
                // come from the first item's properties, and later items are read with those same
                // descriptors. An empty list leaves properties null, which selects single-column
                // output.
                if (typedList != null)
                {
                    properties = typedList.GetItemProperties(null);
                }
                else
                {
                    foreach (var item in list)
                    {
                        properties = TypeDescriptor.GetProperties(item);
                        break;
                    }
                }

                if (options.SelectedFileType == FileTypes.XmlFileType)
                {
                    using (var w = new XmlTextWriter(fileName, Encoding.UTF8))
                    {
                        w.WriteStartDocument();
                        w.WriteStartElement("list");
                        // Write the headers
                        if (properties != null)
                        {
                            w.WriteStartElement("header");
                            foreach (PropertyDescriptor item in properties)
                            {
                                w.WriteStartElement("field");
                                w.WriteAttributeString("name", item.Name);
                                w.WriteAttributeString("displayName", item.DisplayName);
                                w.WriteAttributeString("dataType", item.PropertyType.FullName);
                                w.WriteEndElement(); // </field>
                            }
                            w.WriteEndElement(); // </header>

                            // Each row becomes an item element with one child per property, named
                            // by the property's Name rather than its DisplayName. A null value
                            // leaves that child out, so rows can have different children.
                            foreach (var obj in list)
                            {
                                w.WriteStartElement("item");
                                foreach (PropertyDescriptor item in properties)
                                {
                                    var value = item.GetValue(obj);
                                    if (value != null)
                                    {
                                        w.WriteElementString(item.Name, value.ToString());
                                    }
                                }
                                w.WriteEndElement(); // </item>
                            }
                        }
                        else
                        {
                            // One column
                            foreach (var item in list)
                            {
                                // With no column information, each item is written as its ToString
                                // text. A null item becomes an empty item element.
                                w.WriteElementString("item", item != null ? item.ToString() : string.Empty);
                            }
                        }

                        w.WriteEndElement();// </list>
                    }
                }
                else
                {
                    // Tabular output
                    string delimiter;
                    // Any chosen type other than CSV and XML, including the tab-delimited default,
                    // gets a tab delimiter.
                    if (options.SelectedFileType == FileTypes.CsvFileType)
                        delimiter = ",";
                    else
                        delimiter = "\t";
                    using (var w = System.IO.File.CreateText(fileName))
                    {
                        ExportTabularFile(delimiter, list, properties, w);
                    }
                }
            }
        }

        /// <summary>
        /// A field is wrapped in double quotes only when it holds the delimiter, a quote, CR or LF.
        /// Inner quotes are doubled: with delimiter "," the text a"b,c becomes "a""b,c". The same
        /// rule applies to tab output, with tab as the trigger in place of comma.
        /// </summary>
        private static string QuoteField(string text, string delimiter)
        {
            if (text.Contains(delimiter) || text.Contains("\"") || text.Contains("\r") || text.Contains("\n"))
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            return text;
        }

        private static void ExportTabularFile(string delimiter, IList list, PropertyDescriptorCollection properties, StreamWriter writer)
        {
            // The first flag puts a delimiter only between fields, never before the first one. It
            // is reset for each data row.
            var first = true;
            // Write the headers
            if (properties != null)
            {
                foreach (PropertyDescriptor item in properties)
                {
                    if (first)
                        first = false;
                    else
                        writer.Write(delimiter);
                    // Header text is DisplayName, and it is written without going through
                    // QuoteField.
                    writer.Write(item.DisplayName);
                }

                writer.WriteLine();
            }

            // Write the data
            foreach (var obj in list)
            {
                first = true;
                if (properties != null)
                {
                    foreach (PropertyDescriptor item in properties)
                    {
                        if (first)
                            first = false;
                        else
                            writer.Write(delimiter);

                        // If a getter or ToString throws, the cell is left empty. Its delimiter
                        // has already been written, so later columns stay aligned.
                        try
                        {
                            var value = item.GetValue(obj);
                            if (value != null)
                            {
                                var text = value.ToString();
                                if (text != null)
                                    writer.Write(QuoteField(text, delimiter));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Without columns, the item's text is written without quoting. A failure
                        // during the write is swallowed, leaving a blank line for that item.
                        writer.Write(obj);
                    }
                    catch
                    {
                    }
                }

                // Every row ends with a line break, even when all its cells failed, so the output
                // keeps one line per list item.
                writer.WriteLine();
            }
        }
    }
}
