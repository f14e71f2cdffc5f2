using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Compares members by identity rather than by object, so that a member read from metadata
    /// equals the runtime member it mirrors (and two mirrors of one member equal each other).
    /// Types are equal by full name and assembly simple name, generic instances by definition and
    /// arguments, generic parameters by owner kind and position; methods by declaring type, name,
    /// generic arity and parameter types; fields, properties and events by declaring type and name.
    /// </summary>
    public class MemberEqualityComparer : IEqualityComparer<MemberInfo>
    {
        /// <summary>
        /// The comparer; as an <see cref="IEqualityComparer{MemberInfo}"/> it also serves for
        /// types, methods and fields.
        /// </summary>
        public static readonly MemberEqualityComparer Instance = new MemberEqualityComparer();

        private MemberEqualityComparer()
        {
        }

        public static bool Equal(MemberInfo x, MemberInfo y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            // Types are not compared by MemberType: a runtime nested type reports NestedType, a
            // type read from metadata TypeInfo.
            var xType = x as Type;
            if (xType != null || y is Type)
                return xType != null && y is Type && TypesEqual(xType, (Type)y);
            if (x.MemberType != y.MemberType) return false;

            if (!Equal(x.DeclaringType, y.DeclaringType) || x.Name != y.Name) return false;

            var xMethod = x as MethodBase;
            return xMethod == null || MethodsEqual(xMethod, (MethodBase)y);
        }

        private static bool TypesEqual(Type x, Type y)
        {
            if (x.IsGenericParameter || y.IsGenericParameter)
                return x.IsGenericParameter && y.IsGenericParameter
                    && (x.DeclaringMethod == null) == (y.DeclaringMethod == null)
                    && x.GenericParameterPosition == y.GenericParameterPosition;

            if (x.HasElementType || y.HasElementType)
                return x.IsArray == y.IsArray && x.IsByRef == y.IsByRef && x.IsPointer == y.IsPointer
                    && (!x.IsArray || x.GetArrayRank() == y.GetArrayRank())
                    && TypesEqual(x.GetElementType(), y.GetElementType());

            bool xConstructed = x.IsGenericType && !x.IsGenericTypeDefinition;
            bool yConstructed = y.IsGenericType && !y.IsGenericTypeDefinition;
            if (xConstructed || yConstructed)
                return xConstructed && yConstructed
                    && TypesEqual(x.GetGenericTypeDefinition(), y.GetGenericTypeDefinition())
                    && ArgumentsEqual(x.GetGenericArguments(), y.GetGenericArguments());

            // Full names first: they differ for almost every pair, and the assembly names cost
            // more to get.
            return x.FullName == y.FullName
                && string.Equals(x.Assembly.GetName().Name, y.Assembly.GetName().Name, StringComparison.OrdinalIgnoreCase);
        }

        private static bool MethodsEqual(MethodBase x, MethodBase y)
        {
            if (x.IsGenericMethod != y.IsGenericMethod || x.IsGenericMethodDefinition != y.IsGenericMethodDefinition) return false;
            if (x.IsGenericMethod)
            {
                Type[] xArguments = x.GetGenericArguments(), yArguments = y.GetGenericArguments();
                if (xArguments.Length != yArguments.Length) return false;
                if (!x.IsGenericMethodDefinition && !ArgumentsEqual(xArguments, yArguments)) return false;
            }
            ParameterInfo[] xParameters = x.GetParameters(), yParameters = y.GetParameters();
            if (xParameters.Length != yParameters.Length) return false;
            for (int i = 0; i < xParameters.Length; i++)
                if (!Equal(xParameters[i].ParameterType, yParameters[i].ParameterType)) return false;
            return true;
        }

        private static bool ArgumentsEqual(Type[] x, Type[] y)
        {
            if (x.Length != y.Length) return false;
            for (int i = 0; i < x.Length; i++)
                if (!TypesEqual(x[i], y[i])) return false;
            return true;
        }

        public bool Equals(MemberInfo x, MemberInfo y)
        {
            return Equal(x, y);
        }

        /// <summary>
        /// Built from the name only, which equal members share whatever their origin.
        /// </summary>
        public int GetHashCode(MemberInfo obj)
        {
            return obj == null ? 0 : obj.Name.GetHashCode();
        }
    }
}
