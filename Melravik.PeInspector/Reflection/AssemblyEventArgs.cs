using System;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Names the assembly that was added to an <see cref="AssemblyList"/>.
    /// </summary>
    public class AssemblyEventArgs : EventArgs
    {
        public AssemblyEventArgs(Assembly assembly)
        {
            Assembly = assembly;
        }

        public Assembly Assembly { get; private set; }
    }
}
