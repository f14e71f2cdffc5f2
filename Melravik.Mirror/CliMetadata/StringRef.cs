namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// An index into the #Strings heap, resolved on demand.
    /// </summary>
    public class StringRef : DataRef
    {
        public StringRef(int heapIndex, MetadataContainer container)
            : base(heapIndex, container)
        {
        }

        /// <summary>
        /// The string the index points at.
        /// </summary>
        public override string ToString()
        {
            return Container.GetString(this);
        }
    }
}
