namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the DeclSecurity table (ECMA-335 II.22.11). A declarative security permission set.
    /// </summary>
    public class DeclSecurityRow : MetadataRow
    {
        public ushort Action { get; set; }

        [CodedIndex(CodedIndexType.HasDeclSecurity)]
        public CodedIndex Parent { get; set; }

        [SecurityElementBlob]
        public BlobRef PermissionSet { get; set; }
    }
}
