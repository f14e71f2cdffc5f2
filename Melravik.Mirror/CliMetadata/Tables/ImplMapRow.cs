/*
 * One ImplMap row for a P/Invoke import: flags stored as a 16-bit constant, the forwarded member,
 * the imported name and the ModuleRef it imports from.
 */
namespace Melravik.Mirror.CliMetadata.Tables
{
  public class ImplMapRow : MetadataRow
  {
    [ConstantField(typeof(short))]
    public PinvokeAttributes MappingFlags { get; set; }

    [CodedIndex(CodedIndexType.MemberForwarded)]
    public CodedIndex MemberForwarded { get; set; }

    public StringRef ImportName { get; set; }

    [SimpleIndex(MetadataTableNumber.ModuleRef)]
    public CodedIndex ImportScope { get; set; }
  }
}
