namespace Melravik.Mirror.CliMetadata.Tables
{
  public class TypeRefRow : MetadataRow
  {
    [CodedIndex(CodedIndexType.ResolutionScope)]
    public CodedIndex ResolutionScope { get; set; }

    public StringRef TypeName { get; set; }

    public StringRef TypeNamespace { get; set; }
  }
}
