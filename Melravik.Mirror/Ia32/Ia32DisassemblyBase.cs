/*
 * Abstract base for a disassembled region: the constructor fixes its base address and length,
 * subclasses supply ContainsAddress and the instruction sequence, and InstructionAt searches that
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Melravik.Mirror.Ia32
{
    public abstract class Ia32DisassemblyBase
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int64 _baseAddress;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 _length;

        /// <summary>
        /// Being internal, this constructor lets only types in the same assembly derive from the
        /// class.
        /// </summary>
        internal Ia32DisassemblyBase(Int64 baseAddress, Int32 length)
        {
            this.BaseAddress = baseAddress;
            this.Length = length;
        }

        public Int64 BaseAddress
        {
            get => _baseAddress;
            private set => _baseAddress = value;
        }
        public Int32 Length
        {
            get => _length;
            private set => _length = value;
        }

        public abstract Boolean ContainsAddress(Int64 address);
        public abstract IEnumerable<Ia32Instruction> Instructions { get; }

        public Ia32Instruction InstructionAt(Int64 address)
        {
            // This is a linear scan that matches Offset exactly; an address inside an instruction
            // finds nothing and yields the type's default.
            Ia32Instruction instruction =
                Instructions.FirstOrDefault(i => i.Offset == address);
            return instruction;
        }
    }
}
