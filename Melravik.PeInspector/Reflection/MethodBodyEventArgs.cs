using System;
using System.Reflection;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The method whose body a code document builder starts or ends writing, with its IL body and
    /// the decompilation the statements come from.
    /// </summary>
    internal class MethodBodyEventArgs : EventArgs
    {
        public MethodBodyEventArgs(MethodBase method, MethodBody methodBody, MethodDecompilation disassembly)
        {
            this.Method = method;
            this.MethodBody = methodBody;
            this.Disassembly = disassembly;
        }

        public MethodBase Method { get; private set; }

        public MethodBody MethodBody { get; private set; }

        public MethodDecompilation Disassembly { get; private set; }
    }
}
