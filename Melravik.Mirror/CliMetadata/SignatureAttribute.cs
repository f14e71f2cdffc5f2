namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Marks a <see cref="SignatureRef"/> column with the kind of signature it holds.
    /// </summary>
    public class SignatureAttribute : MetadataFieldAttribute
    {
        public SignatureAttribute(SignatureKind kind)
        {
            this.Kind = kind;
        }

        public SignatureKind Kind { get; private set; }
    }
}
