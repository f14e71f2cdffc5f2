namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// One function imported from a module.
    /// </summary>
    public class ImportedFunction
    {
        internal ImportedFunction(string decoratedName, int ordinal, uint thunkRva)
        {
            this.DecoratedName = decoratedName;
            this.Ordinal = ordinal;
            this.ThunkRva = thunkRva;
        }

        /// <summary>
        /// The imported name, or null for an import by ordinal.
        /// </summary>
        public string DecoratedName { get; private set; }

        /// <summary>
        /// The ordinal of an import by ordinal, else the name's hint.
        /// </summary>
        public int Ordinal { get; private set; }

        /// <summary>
        /// RVA of the import address table slot that calls through this import read, as in
        /// "call dword ptr [slot]".
        /// </summary>
        public uint ThunkRva { get; private set; }
    }
}
