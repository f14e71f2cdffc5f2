namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// An index into the #Blob heap, resolved on demand.
    /// </summary>
    public class BlobRef : DataRef
    {
        public BlobRef(int heapIndex, MetadataContainer container)
            : base(heapIndex, container)
        {
        }

        /// <summary>
        /// True for heap index 0, which stands for no blob.
        /// </summary>
        public bool IsNull
        {
            get { return HeapIndex == 0; }
        }

        /// <summary>
        /// The blob's bytes in hex.
        /// </summary>
        public override string ToString()
        {
            var data = Container.GetBlob(this);
            return data == null ? string.Empty : BlobRefPropertyDescriptor.BlobToText(data);
        }
    }
}
