namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Base of the row classes. A row class has one public property with a public setter per column,
    /// in column order, and no other public settable properties: <see cref="MetadataRowReaderBuilder"/>
    /// reads each such property as a column.
    /// </summary>
    public abstract class MetadataRow
    {
        /// <summary>
        /// Text for the row, with names looked up in the container.
        /// </summary>
        public virtual string ToString(MetadataContainer container)
        {
            return ToString();
        }
    }
}
