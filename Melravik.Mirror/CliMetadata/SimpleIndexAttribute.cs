namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Marks an index column that points into one table.
    /// </summary>
    public class SimpleIndexAttribute : MetadataFieldAttribute
    {
        public SimpleIndexAttribute(MetadataTableNumber table)
        {
            this.Table = table;
        }

        public MetadataTableNumber Table { get; private set; }
    }
}
