using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melravik
{
    /// <summary>
    /// Reflection helpers shared by the expression model and the analyzer.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Gets the user-defined conversions out of the type: the operators it declares that take
        /// one parameter of the type itself. Primitive types have none.
        /// </summary>
        /// <param name="type">The type to convert from.</param>
        /// <param name="implicitOnly">True to leave out the explicit operators.</param>
        public static IEnumerable<Conversion> FindConversions(this Type type, bool implicitOnly)
        {
            return from method in type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                   where IsConversionOperator(method, implicitOnly) && method.GetParameters()[0].ParameterType == type
                   select new Conversion(method);
        }

        /// <summary>
        /// Finds the user-defined conversion from one type to another, declared on either type. An
        /// implicit operator is preferred over an explicit one.
        /// </summary>
        /// <returns>The conversion, or null if there is none.</returns>
        public static Conversion FindConversion(Type from, Type to, bool implicitOnly)
        {
            MethodInfo conversion = new[] { from, to }
                .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(method => IsConversionOperator(method, implicitOnly) && method.ReturnType == to && method.GetParameters()[0].ParameterType == from)
                .OrderByDescending(method => method.Name == "op_Implicit")
                .FirstOrDefault();

            return conversion == null ? null : new Conversion(conversion);
        }

        /// <summary>
        /// Tells whether the field is a static field a compiler generated to cache the delegate of
        /// an anonymous method. Only the name is used, so fields read from metadata alone qualify.
        /// </summary>
        public static bool IsAnonymousDelegateCacheField(FieldInfo field)
        {
            // Old csc uses CS$<>9__CachedAnonymousMethodDelegateN and mcs <>f__am$cacheN on the
            // declaring type; Roslyn uses <>9__N_M on the nested <>c class.
            string name = field.Name;

            return field.IsStatic && (name.StartsWith("CS$<>9__CachedAnonymousMethodDelegate", StringComparison.Ordinal)
                || name.StartsWith("<>f__am$cache", StringComparison.Ordinal)
                || (name.StartsWith("<>9__", StringComparison.Ordinal) && field.DeclaringType.Name == "<>c"));
        }

        /// <summary>
        /// Gets the property of the accessor's declaring type whose get or set method is the
        /// accessor, whatever its visibility, or null if there is none.
        /// </summary>
        public static PropertyInfo Property(this MethodInfo accessor)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

            // Methods are compared by token and module, so an accessor reflected through another
            // type still matches.
            return accessor.DeclaringType.GetProperties(flags).FirstOrDefault(property =>
                property.GetAccessors(true).Any(method => method.MetadataToken == accessor.MetadataToken && method.Module == accessor.Module));
        }

        /// <summary>
        /// Creates a delegate of the given type for the method (the generic form exists only from
        /// .NET 5 on).
        /// </summary>
        internal static TDelegate CreateDelegate<TDelegate>(this MethodInfo method) where TDelegate : Delegate
        {
            return (TDelegate)method.CreateDelegate(typeof(TDelegate));
        }

        private static bool IsConversionOperator(MethodInfo method, bool implicitOnly)
        {
            return (method.Name == "op_Implicit" || (!implicitOnly && method.Name == "op_Explicit")) && method.GetParameters().Length == 1;
        }
    }
}
