namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// A version stored as two bytes, major then minor.
    /// </summary>
    public struct SmallVersion
    {
        public byte Major { get; private set; }

        public byte Minor { get; private set; }

        public override string ToString()
        {
            return Major + "." + Minor;
        }
    }
}
