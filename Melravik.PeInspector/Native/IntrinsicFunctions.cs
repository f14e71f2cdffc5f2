/*
 * Exposes two boolean checks as expression functions named "__parity" and "__auxcarry", each bound
 * through a BoundMethodCallFunction to its static method, so flag expressions can refer to them as
 * calls.
 */
using System;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Native {
    public class IntrinsicFunctions {
        public static readonly ExpressionFunction ParityFunction = new BoundMethodCallFunction("__parity", new Func<Object, Boolean>(IntrinsicFunctions.Parity).Method);
        public static readonly ExpressionFunction AuxCarryFunction = new BoundMethodCallFunction("__auxcarry", new Func<Object, Boolean>(IntrinsicFunctions.AuxCarry).Method);

        public static Boolean Parity(Object value) {
            throw new NotImplementedException();
        }

        public static Boolean AuxCarry(Object value) {
            throw new NotImplementedException();
        }

    }
}
