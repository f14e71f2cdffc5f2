/*
 * Exception that keeps the Ia32 mnemonic it was created with in a property that only the class
 * itself can set.
 */
using System;
using Melravik.Mirror.Ia32;

namespace Melravik.PeInspector.Native {
    class UnrecognizedMnemonicException : Exception {
        public UnrecognizedMnemonicException(Mnemonic mnemonic) {
            this.Mnemonic = mnemonic;
        }

        public Mnemonic Mnemonic {
            get;
            private set;
        }
    }
}
