using System;
using System.Collections.Generic;
using System.Reflection;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The types of an assembly, read once; indexing threads read it, so it does not change after
    /// <see cref="Create"/>.
    /// </summary>
    public class AssemblyIndex
    {
        private readonly Type[] _types;

        private AssemblyIndex(Assembly assembly)
        {
            Assembly = assembly;
            _types = assembly.GetAllTypes();
        }

        public static AssemblyIndex Create(Assembly assembly, IAssemblyLoadContext loadContext)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            return new AssemblyIndex(assembly);
        }

        public Assembly Assembly { get; private set; }

        /// <summary>
        /// All types of the assembly, nested ones included.
        /// </summary>
        public IEnumerable<Type> GetAllTypes()
        {
            return _types;
        }
    }
}
