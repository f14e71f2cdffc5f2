using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A namespace of one assembly and its top-level types: a node of the type tree and the
    /// content of the namespace page.
    /// </summary>
    public class NamespaceScope
    {
        public NamespaceScope(string name, Assembly assembly, IEnumerable<Type> types)
        {
            Name = name;
            Assembly = assembly;
            Types = types;
        }

        /// <summary>
        /// The namespace; empty for the global namespace.
        /// </summary>
        public string Name { get; private set; }

        public Assembly Assembly { get; private set; }

        public IEnumerable<Type> Types { get; private set; }
    }
}
