using System;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Reflection helpers of the assembly browser.
    /// </summary>
    public static class MetadataExtensions
    {
        /// <summary>
        /// All types of the assembly, nested ones included; when some fail to load, the others.
        /// </summary>
        public static Type[] GetAllTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null).ToArray();
            }
        }

        /// <summary>
        /// Whether the type derives from System.Attribute; compared by name, so that mirrored types answer too.
        /// </summary>
        public static bool IsAttribute(this Type type)
        {
            return DerivesFrom(type, "System.Attribute");
        }

        /// <summary>
        /// Whether the type derives from System.Exception; compared by name, so that mirrored types answer too.
        /// </summary>
        public static bool IsException(this Type type)
        {
            return DerivesFrom(type, "System.Exception");
        }

        private static bool DerivesFrom(Type type, string baseTypeName)
        {
            for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                if (baseType.FullName == baseTypeName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The method of <paramref name="type"/> that implements the interface method, from the
        /// type's interface map; by name and parameter types when the type has no map for it.
        /// </summary>
        public static MethodInfo GetImplementationOn(this MethodInfo interfaceMethod, Type type)
        {
            try
            {
                return InterfaceMethodMapping.FromInterfaceMapping(type.GetInterfaceMap(interfaceMethod.DeclaringType))
                    .Where(mapping => MemberEqualityComparer.Equal(mapping.InterfaceMethod, interfaceMethod))
                    .Select(mapping => mapping.Implementation)
                    .FirstOrDefault();
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException)
            {
                var parameterTypes = interfaceMethod.GetParameters().Select(parameter => parameter.ParameterType);
                return type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(method => (method.Name == interfaceMethod.Name || method.Name.EndsWith("." + interfaceMethod.Name, StringComparison.Ordinal))
                        && method.GetParameters().Select(parameter => parameter.ParameterType).SequenceEqual(parameterTypes, MemberEqualityComparer.Instance));
            }
        }
    }
}
