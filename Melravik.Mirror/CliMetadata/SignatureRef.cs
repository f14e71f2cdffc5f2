namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// An index into the #Blob heap where a signature lies, with the kind of signature its column
    /// holds.
    /// </summary>
    public class SignatureRef : BlobRef
    {
        public SignatureRef(int heapIndex, MetadataContainer container, SignatureKind signatureKind)
            : base(heapIndex, container)
        {
            this.SignatureKind = signatureKind;
        }

        public SignatureKind SignatureKind { get; private set; }
    }
}
