using System.Reflection;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// STAND-IN until "dependency index and graphs" (group 4 of the reflection map) is merged:
    /// only the surface that IDisassemblyHost names. Delete the Group4StandIns folder when the
    /// real type is built.
    /// </summary>
    public abstract class MsilDependency
    {
        protected MsilDependency(Module targetModule, int offset)
        {
            TargetModule = targetModule;
            Offset = offset;
        }

        public Module TargetModule { get; private set; }

        public int Offset { get; private set; }
    }
}
