using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The types of an assembly and its namespaces, read once when the index is created and not
    /// changed afterwards, so that indexing threads may read it.
    /// </summary>
    public class AssemblyIndex
    {
        private readonly Type[] _types;
        private readonly NamespaceScope[] _namespaces;

        private AssemblyIndex(Assembly assembly, IAssemblyLoadContext loadContext)
        {
            Assembly = assembly;
            LoadContext = loadContext;
            // When some types fail to load, the types that did load are still worth showing.
            _types = assembly.GetAllTypes();
            // Types of the global namespace form the scope with the empty name.
            _namespaces = _types.Where(type => type.DeclaringType == null)
                .GroupBy(type => type.Namespace ?? String.Empty)
                .OrderBy(types => types.Key, StringComparer.Ordinal)
                .Select(types => new NamespaceScope(types.Key, assembly, types.ToArray()))
                .ToArray();
        }

        public static AssemblyIndex Create(Assembly assembly, IAssemblyLoadContext loadContext)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            return new AssemblyIndex(assembly, loadContext);
        }

        public Assembly Assembly { get; private set; }

        /// <summary>
        /// The context the assembly was loaded through.
        /// </summary>
        public IAssemblyLoadContext LoadContext { get; private set; }

        /// <summary>
        /// The namespaces of the assembly, ordered by name.
        /// </summary>
        public IEnumerable<NamespaceScope> Namespaces
        {
            get { return _namespaces; }
        }

        /// <summary>
        /// All types of the assembly, nested types included.
        /// </summary>
        public IEnumerable<Type> GetAllTypes()
        {
            return _types;
        }

        /// <summary>
        /// The members that the browser shows under a type: its nested types, then its
        /// constructors, methods (without property and event accessors), properties, events and
        /// fields, each group ordered by name.
        /// </summary>
        public static MemberInfo[] GetTypeMembers(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            const BindingFlags declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var properties = type.GetProperties(declared);
            var events = type.GetEvents(declared);
            // Accessors are recognised by token, since a load context may hand out more than one
            // object for the same method.
            var accessorTokens = new HashSet<int>(properties.SelectMany(property => property.GetAccessors(true))
                .Concat(events.SelectMany(eventInfo => new[] { eventInfo.GetAddMethod(true), eventInfo.GetRemoveMethod(true), eventInfo.GetRaiseMethod(true) }))
                .Where(accessor => accessor != null)
                .Select(accessor => accessor.MetadataToken));
            var groups = new IEnumerable<MemberInfo>[]
            {
                type.GetNestedTypes(declared),
                type.GetConstructors(declared),
                type.GetMethods(declared).Where(method => !accessorTokens.Contains(method.MetadataToken)),
                properties,
                events,
                type.GetFields(declared)
            };
            return groups.SelectMany(members => members.OrderBy(member => member, MemberNameComparer.Instance)).ToArray();
        }

        /// <summary>
        /// Returns null when the assembly declares no type in the namespace.
        /// </summary>
        public NamespaceScope GetNamespaceScope(string ns)
        {
            return _namespaces.FirstOrDefault(scope => scope.Name == (ns ?? String.Empty));
        }
    }
}
