namespace Melravik.Mirror.CliMetadata.Tables
{
  public class TypeRefRow : MetadataRow
  {
    [CodedIndex(CodedIndexType.ResolutionScope)]
    public CodedIndex ResolutionScope { get; set; }

    public StringRef TypeName { get; set; }

    public StringRef TypeNamespace { get; set; }

    /// <summary>
    /// Returns "Namespace.Name", or the bare name when the namespace is empty (as for nested
    /// types, whose scope is their enclosing TypeRef).
    /// </summary>
    public string GetFullName(MetadataContainer container)
    {
      string ns = container.GetString(TypeNamespace);
      string name = container.GetString(TypeName);
      return string.IsNullOrEmpty(ns) ? name : ns + "." + name;
    }
  }
}
