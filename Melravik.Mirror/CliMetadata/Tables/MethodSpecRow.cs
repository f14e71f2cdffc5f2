namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the MethodSpec table (ECMA-335 II.22.29). An instance of a generic method.
    /// </summary>
    public class MethodSpecRow : MetadataRow
    {
        [CodedIndex(CodedIndexType.MethodDefOrRef)]
        public CodedIndex Method { get; set; }

        [Signature(SignatureKind.MethodSpec)]
        public SignatureRef Instantiation { get; set; }
    }
}
