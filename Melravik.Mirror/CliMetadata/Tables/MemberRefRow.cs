namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the MemberRef table (ECMA-335 II.22.25). A reference to a field or method.
    /// </summary>
    public class MemberRefRow : MetadataRow
    {
        [CodedIndex(CodedIndexType.MemberRefParent)]
        public CodedIndex Class { get; set; }

        public StringRef Name { get; set; }

        [Signature(SignatureKind.MemberRef)]
        public SignatureRef Signature { get; set; }
    }
}
