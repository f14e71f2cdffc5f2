/*
 * Describes one opcode by numeric value, size and mnemonic, all set once at construction.
 */
namespace Melravik.Lexical.Ia32 {
    using System;

    internal class OpCode {
        public String Mnemonic { get; private set; }
        public UInt32 Value { get; private set; }
        public Int32 Size { get; private set; }

        /// <summary>
        /// A null mnemonic is rejected, while value and size are stored unchecked.
        /// </summary>
        public OpCode(UInt32 value, Int32 size, String mnemonic) {
            ArgumentValidation.CheckNullArgument("mnemonic", mnemonic);
            this.Value = value;
            this.Size = size;
            this.Mnemonic = mnemonic;
        }
    }
}
