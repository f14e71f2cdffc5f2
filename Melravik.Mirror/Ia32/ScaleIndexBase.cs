namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// The SIB byte: scale in bits 7-6, index in bits 5-3, base in bits 2-0.
    /// </summary>
    public struct ScaleIndexBase
    {
        public ScaleIndexBase(byte value)
            : this()
        {
            this.Value = value;
        }

        public byte Value { get; private set; }

        /// <summary>
        /// 1, 2, 4 or 8.
        /// </summary>
        public int ScaleFactor
        {
            get { return 1 << (Value >> 6); }
        }

        public Index Index
        {
            get { return (Index)((Value >> 3) & 7); }
        }

        public Base Base
        {
            get { return (Base)(Value & 7); }
        }
    }
}
