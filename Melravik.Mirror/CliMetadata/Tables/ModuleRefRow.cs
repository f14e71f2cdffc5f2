namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the ModuleRef table (ECMA-335 II.22.31). A reference to another module of the assembly or to a native DLL.
    /// </summary>
    public class ModuleRefRow : MetadataRow
    {
        public StringRef Name { get; set; }
    }
}
