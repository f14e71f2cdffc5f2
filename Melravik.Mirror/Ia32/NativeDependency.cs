/*
 * Holds one 64-bit source offset, set by the constructor; the private setter keeps it read-only to
 * other code.
 */
using System;
using System.Diagnostics;

namespace Melravik.Mirror.Ia32
{
    public class NativeDependency
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int64 _sourceOffset;

        public NativeDependency(Int64 sourceOffset)
        {
            this.SourceOffset = sourceOffset;
        }

        public Int64 SourceOffset
        {
            get => _sourceOffset;
            private set => _sourceOffset = value;
        }
    }
}
