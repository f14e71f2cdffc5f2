using System;
using System.Reflection;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// Something the code of a member depends on: a type, method, field or string, found at an IL
    /// offset (0 for what the declaration itself names). The target module is the one whose
    /// metadata defines it.
    /// </summary>
    public abstract class MsilDependency
    {
        protected MsilDependency(Module targetModule, int offset)
        {
            if (targetModule == null)
                throw new ArgumentNullException("targetModule");

            TargetModule = targetModule;
            Offset = offset;
        }

        public Module TargetModule { get; private set; }

        public int Offset { get; private set; }
    }
}
