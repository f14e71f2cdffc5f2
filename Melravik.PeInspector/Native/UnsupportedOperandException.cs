/*
 * Exception that carries the Ia32 operand which could not be handled, so a catcher can read it
 * from Operand.
 */
using System;
using System.Diagnostics;
using Melravik.Mirror.Ia32;

namespace Melravik.PeInspector.Native
{
    internal class
    UnsupportedOperandException : Exception
    {
        public
        UnsupportedOperandException(Operand operand)
        {
            // A null operand raises ArgumentNullException instead, so Operand is never null.
            if (ReferenceEquals(null, operand)) throw new ArgumentNullException("operand");
            Operand = operand;
        }

        public 
        Operand Operand {
            get {
                return _operand;
            }
            private set {
                _operand = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Operand _operand;
    }
}
