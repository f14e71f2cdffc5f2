namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// One function in a module's export directory.
    /// </summary>
    public class ExportedFunction
    {
        internal ExportedFunction(string decoratedName, uint rva, int ordinal, bool isForwarded)
        {
            this.DecoratedName = decoratedName;
            this.Rva = rva;
            this.Ordinal = ordinal;
            this.IsForwarded = isForwarded;
        }

        /// <summary>
        /// The exported name as stored, or null for a function exported by ordinal only.
        /// </summary>
        public string DecoratedName { get; private set; }

        public int Ordinal { get; private set; }

        /// <summary>
        /// The function's RVA, or for a forwarded export the RVA of its forwarder string.
        /// </summary>
        public uint Rva { get; private set; }

        public bool IsForwarded { get; private set; }
    }
}
