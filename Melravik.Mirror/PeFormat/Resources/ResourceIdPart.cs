namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// A path level given by number: the type at the first level, the language at the third.
    /// </summary>
    public class ResourceIdPart : ResourcePathPart
    {
        public ResourceIdPart(short id)
        {
            this.Id = id;
        }

        /// <summary>
        /// The id as stored, a 16-bit value.
        /// </summary>
        public short Id { get; private set; }

        public override string ToString()
        {
            return ((ushort)Id).ToString();
        }
    }
}
