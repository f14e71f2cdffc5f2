using System;
using System.Collections.Generic;
using System.Reflection;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// STAND-IN until "dependency index and graphs" (group 4 of the reflection map) is merged:
    /// only the members that IAssemblyListHost, the list document and the host call, with no
    /// index behind them. Reflection/DependencyIndex.cs is the real type; delete the
    /// Group4StandIns folder when it is built.
    /// </summary>
    public abstract class DependencyIndex
    {
        protected DependencyIndex(IAssemblyListHost host)
        {
            if (host == null)
                throw new ArgumentNullException("host");
            Host = host;
        }

        public IAssemblyListHost Host { get; private set; }

        public abstract IEnumerable<MsilDependency> GetDependenciesOf(ModuleMemberReference dependentMember, ProgressInfo progress);

        public void AddAssembly(Assembly assembly)
        {
        }
    }
}
