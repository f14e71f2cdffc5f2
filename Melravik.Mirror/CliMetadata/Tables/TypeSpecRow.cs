namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the TypeSpec table (ECMA-335 II.22.39). A type given by signature, such as a generic instance or an array.
    /// </summary>
    public class TypeSpecRow : MetadataRow
    {
        [Signature(SignatureKind.TypeSpec)]
        public SignatureRef Signature { get; set; }
    }
}
