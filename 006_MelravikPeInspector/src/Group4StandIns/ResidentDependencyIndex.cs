using System.Collections.Generic;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// STAND-IN until "dependency index and graphs" (group 4 of the reflection map) is merged: an
    /// index that knows no dependency. Reflection/ResidentDependencyIndex.cs is the real type;
    /// delete the Group4StandIns folder when it is built.
    /// </summary>
    internal class ResidentDependencyIndex : DependencyIndex
    {
        internal ResidentDependencyIndex(IAssemblyListHost host) : base(host)
        {
        }

        public override IEnumerable<MsilDependency> GetDependenciesOf(ModuleMemberReference dependentMember, ProgressInfo progress)
        {
            return new MsilDependency[0];
        }
    }
}
