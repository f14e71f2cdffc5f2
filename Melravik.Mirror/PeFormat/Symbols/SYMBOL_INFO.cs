using System.Runtime.InteropServices;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Field order and sizes form the marshalled layout passed to dbghelp. Reordering or resizing
    /// fields changes the native offsets.
    /// </summary>
    internal struct SYMBOL_INFO
    {
        /// <summary>
        /// Name is marshalled as an inline buffer of this many characters.
        /// </summary>
        public const int NameBufferLength = 600;

        public int SizeOfStruct;

        public int TypeIndex; // Type Index of symbol

        public ulong Reserved1;

        public ulong Reserved2;

        public int Index;

        public int Size;

        public long ModBase; // ModBase of this symbol

        public int Flags;

        public long Value; // Value of symbol, ValuePresent should be 1

        public long Address; // Address of symbol including base address of module/pdb

        public int Register; // register holding value or pointer to value

        public uint Scope; // scope of the symbol

        public uint Tag; // pdb classification

        public int NameLen; // Actual length of name

        /// <summary>
        /// Tells the native side how many characters of Name it may fill.
        /// </summary>
        public int MaxNameLen;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameBufferLength)]
        public string Name;
    }
}
