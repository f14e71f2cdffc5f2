/*
 * Ties an expression to the instruction offset it came from, a type inferred for it, and the
 * lineage records it was built from, so a value can be traced back through Dependencies as a
 * graph. Every value is assigned once by the constructor, and all setters are private.
 */
using System;
using System.Diagnostics;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Native
{
    internal class 
    NativeVariableLineage
    {
        public 
        NativeVariableLineage(Expression value, long instructionOffset, Type inferredType,
            params NativeVariableLineage[] dependencies)
        {
            // Only the expression is required; inferredType may be null.
            if (ReferenceEquals(null, value)) throw new ArgumentNullException("value");
            Value = value;
            InstructionOffset = instructionOffset;
            InferredType = inferredType;
            // Stored as passed, without a copy; calling with no dependencies yields an empty
            // array, not null.
            Dependencies = dependencies;
        }

        public Expression Value {
            get {
                return _value;
            }
            private set {
                _value = value;
            }
        }

        public long InstructionOffset {
            get
            {
                return _instructionOffset;
            }
            private set
            {
                _instructionOffset = value;
            }
        }

        public Type InferredType {
            get
            {
                return _type;
            }
            private set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Backing fields are hidden from the debugger so only the properties show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Expression _value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type _type;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _instructionOffset;

        public
        NativeVariableLineage[] Dependencies
        {
            get
            {
                return _dependencies;
            }
            private set
            {
                _dependencies = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NativeVariableLineage[] _dependencies;
    }

}
