namespace Melravik.PeInspector.CliMetadata
{
  internal class ImplMapRow : MetadataRow
  {
    public short MappingFlags { get; set; }

    [CodedIndex(CodedIndexType.MemberForwarded)]
    public CodedIndex MemberForwarded { get; set; }

    public StringRef ImportName { get; set; }

    [SimpleIndex(MetadataTableNumber.ModuleRef)]
    public CodedIndex ImportScope { get; set; }
  }
}
