/*
 * Works out how a type, member, assembly, namespace scope or any other object is shown: a short
 * heading, a longer qualified heading and an icon key. GetMemberViewInfo dispatches on the runtime
 * kind of the object: types go to GetTypeViewInfo, other members to CreateMemberViewInfo, and
 * assemblies and namespace scopes are handled inline. CreateMemberViewInfo builds method and
 * indexer signatures through GetParameterList and the recursive GetTypeName. GetMemberIconKey
 * picks a key table by the member's kind and an index from 0 to 3 by its visibility. All state is
 * in static tables that are only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// How a member, an assembly or a namespace is shown: a short C#-like heading (List&lt;T&gt;,
    /// Add(T)), a namespace-qualified heading for links, and the key of its icon (a key of
    /// <see cref="MetadataIconKeys"/>). Icons stay keys, so that this type loads without WPF.
    /// </summary>
    public class MemberViewInfo
    {
        /// <summary>
        /// Looked up by FullName and only when useKeywords is set. Generic parameters never reach
        /// this lookup, and the null check skips any other type without a full name.
        /// </summary>
        private static readonly Dictionary<string, string> TypeKeywords = new Dictionary<string, string>
        {
            { "System.Void", "void" }, { "System.Object", "object" }, { "System.String", "string" }, { "System.Boolean", "bool" },
            { "System.Char", "char" }, { "System.SByte", "sbyte" }, { "System.Byte", "byte" }, { "System.Int16", "short" },
            { "System.UInt16", "ushort" }, { "System.Int32", "int" }, { "System.UInt32", "uint" }, { "System.Int64", "long" },
            { "System.UInt64", "ulong" }, { "System.Single", "float" }, { "System.Double", "double" }, { "System.Decimal", "decimal" }
        };

        // Icon keys by visibility: public, family, assembly, private.
        private static readonly string[] ClassKeys = { MetadataIconKeys.Class, MetadataIconKeys.FamilyClass, MetadataIconKeys.AssemblyClass, MetadataIconKeys.PrivateClass };
        private static readonly string[] InterfaceKeys = { MetadataIconKeys.Interface, MetadataIconKeys.FamilyInterface, MetadataIconKeys.AssemblyInterface, MetadataIconKeys.PrivateInterface };
        private static readonly string[] StructKeys = { MetadataIconKeys.Struct, MetadataIconKeys.FamilyStruct, MetadataIconKeys.AssemblyStruct, MetadataIconKeys.PrivateStruct };
        private static readonly string[] EnumKeys = { MetadataIconKeys.Enum, MetadataIconKeys.FamilyEnum, MetadataIconKeys.AssemblyEnum, MetadataIconKeys.PrivateEnum };
        private static readonly string[] DelegateKeys = { MetadataIconKeys.Delegate, MetadataIconKeys.FamilyDelegate, MetadataIconKeys.AssemblyDelegate, MetadataIconKeys.PrivateDelegate };
        private static readonly string[] MethodKeys = { MetadataIconKeys.Method, MetadataIconKeys.FamilyMethod, MetadataIconKeys.AssemblyMethod, MetadataIconKeys.PrivateMethod };
        private static readonly string[] FieldKeys = { MetadataIconKeys.Field, MetadataIconKeys.FamilyField, MetadataIconKeys.AssemblyField, MetadataIconKeys.PrivateField };
        private static readonly string[] PropertyKeys = { MetadataIconKeys.Property, MetadataIconKeys.FamilyProperty, MetadataIconKeys.AssemblyProperty, MetadataIconKeys.PrivateProperty };
        private static readonly string[] EventKeys = { MetadataIconKeys.Event, MetadataIconKeys.FamilyEvent, MetadataIconKeys.AssemblyEvent, MetadataIconKeys.PrivateEvent };

        /// <summary>
        /// Private, so instances come only from the static factories below.
        /// </summary>
        private MemberViewInfo(object member, string heading, string longHeading, string iconKey)
        {
            Member = member;
            Heading = heading;
            LongHeading = longHeading;
            IconKey = iconKey;
        }

        public object Member { get; private set; }

        public string Heading { get; private set; }

        public string LongHeading { get; private set; }

        public string IconKey { get; private set; }

        public static MemberViewInfo GetTypeViewInfo(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // The short heading is unqualified and the long one namespace-qualified, and neither
            // uses keywords for the type itself. Its generic arguments do use keywords, so
            // List<int> gives "List<int>" and "System.Collections.Generic.List<int>".
            return new MemberViewInfo(type, GetTypeName(type, false, false), GetTypeName(type, true, false), GetMemberIconKey(type));
        }

        public static MemberViewInfo GetMethodViewInfo(MethodInfo method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            return CreateMemberViewInfo(method);
        }

        /// <summary>
        /// The view info of a member, an assembly, a namespace scope or any other object (shown
        /// as its text, without an icon). Never null.
        /// </summary>
        public static MemberViewInfo GetMemberViewInfo(object member)
        {
            // Type is checked before MemberInfo because every Type is also a MemberInfo and would
            // otherwise take the method/field path.
            var type = member as Type;
            if (type != null)
                return GetTypeViewInfo(type);
            var memberInfo = member as MemberInfo;
            if (memberInfo != null)
                return CreateMemberViewInfo(memberInfo);
            var assembly = member as Assembly;
            if (assembly != null)
                return new MemberViewInfo(assembly, assembly.GetName().Name, assembly.FullName, MetadataIconKeys.Assembly);
            var scope = member as NamespaceScope;
            if (scope != null)
            {
                // The global namespace has an empty name, so it is shown as "-".
                var name = scope.Name.Length == 0 ? "-" : scope.Name;
                return new MemberViewInfo(scope, name, name, MetadataIconKeys.Namespace);
            }
            // Anything else, null included, shows as its text with a null icon key.
            var text = Convert.ToString(member);
            return new MemberViewInfo(member, text, text, null);
        }

        /// <summary>
        /// The key of the member's kind, with the suffix of its visibility (none for public,
        /// _private, _family for protected and protected internal, _assembly for internal and
        /// private protected). A property or event is as visible as its most visible accessor.
        /// Returns null for other members.
        /// </summary>
        public static string GetMemberIconKey(MemberInfo member)
        {
            var type = member as Type;
            if (type != null)
            {
                string[] keys;
                switch (type.Kind())
                {
                    case TypeKind.Interface: keys = InterfaceKeys; break;
                    case TypeKind.Struct: keys = StructKeys; break;
                    case TypeKind.Enum: keys = EnumKeys; break;
                    case TypeKind.Delegate: keys = DelegateKeys; break;
                    default: keys = ClassKeys; break;
                }
                // Top-level internal types and nested internal or private protected types all fall
                // to 2. A nested protected internal type, for example, is IsNestedFamORAssem and
                // gets index 1.
                var visibility = type.IsPublic || type.IsNestedPublic ? 0
                    : type.IsNestedFamily || type.IsNestedFamORAssem ? 1
                    : type.IsNestedPrivate ? 3
                    : 2;
                return keys[visibility];
            }
            var method = member as MethodBase;
            if (method != null)
                return MethodKeys[GetVisibility(method)];
            var field = member as FieldInfo;
            if (field != null)
                return FieldKeys[field.IsPublic ? 0 : field.IsFamily || field.IsFamilyOrAssembly ? 1 : field.IsPrivate ? 3 : 2];
            var property = member as PropertyInfo;
            // Non-public accessors are included, and Min picks the most visible one: a public
            // getter with a private setter gives min(0, 3) = 0. A property with no accessors falls
            // back to 3.
            if (property != null)
                return PropertyKeys[property.GetAccessors(true).Select(GetVisibility).DefaultIfEmpty(3).Min()];
            var eventInfo = member as EventInfo;
            if (eventInfo != null)
            {
                // Only the add accessor decides the event's visibility; an event without one gets
                // the private key.
                var addMethod = eventInfo.GetAddMethod(true);
                return EventKeys[addMethod == null ? 3 : GetVisibility(addMethod)];
            }
            return null;
        }

        /// <summary>
        /// 0 public, 1 family, 2 assembly, 3 private: the index into the key tables.
        /// </summary>
        private static int GetVisibility(MethodBase method)
        {
            // Internal and private protected (FamANDAssem) methods fall through to 2, the assembly
            // index.
            return method.IsPublic ? 0 : method.IsFamily || method.IsFamilyOrAssembly ? 1 : method.IsPrivate ? 3 : 2;
        }

        private static MemberViewInfo CreateMemberViewInfo(MemberInfo member)
        {
            string heading;
            var method = member as MethodBase;
            var property = member as PropertyInfo;
            if (method != null)
            {
                // Constructors are named after their type, as C# declares them.
                heading = method.IsConstructor ? GetTypeName(method.DeclaringType, false, false).Split('<')[0] : method.Name;
                if (method.IsGenericMethod)
                    heading += "<" + String.Join(", ", method.GetGenericArguments().Select(argument => GetTypeName(argument, false, true))) + ">";
                heading += "(" + GetParameterList(method.GetParameters()) + ")";
            }
            else if (property != null && property.GetIndexParameters().Length > 0)
                heading = property.Name + "[" + GetParameterList(property.GetIndexParameters()) + "]";
            else
                heading = member.Name;

            // Members without a declaring type keep the short heading as their long heading.
            var longHeading = member.DeclaringType == null ? heading : GetTypeName(member.DeclaringType, true, false) + "." + heading;
            return new MemberViewInfo(member, heading, longHeading, GetMemberIconKey(member));
        }

        private static string GetParameterList(ParameterInfo[] parameters)
        {
            // By-ref parameters are unwrapped here and prefixed with out or ref, so GetTypeName
            // never adds its own "ref ". For example, TryParse gives "string, out int".
            return String.Join(", ", parameters.Select(parameter => parameter.ParameterType.IsByRef
                ? (parameter.IsOut ? "out " : "ref ") + GetTypeName(parameter.ParameterType.GetElementType(), false, true)
                : GetTypeName(parameter.ParameterType, false, true)));
        }

        /// <summary>
        /// The C#-like name of a type: generic arguments in angle brackets, nested types after
        /// their declaring type when <paramref name="qualified"/> (with the namespace), C#
        /// keywords for the built-in types when <paramref name="useKeywords"/>.
        /// </summary>
        private static string GetTypeName(Type type, bool qualified, bool useKeywords)
        {
            // Reached only for by-ref types outside a parameter list, such as a by-ref return type
            // or generic argument.
            if (type.IsByRef)
                return "ref " + GetTypeName(type.GetElementType(), qualified, useKeywords);
            if (type.IsPointer)
                return GetTypeName(type.GetElementType(), qualified, useKeywords) + "*";
            if (type.IsArray)
                return GetTypeName(type.GetElementType(), qualified, useKeywords) + "[" + new String(',', type.GetArrayRank() - 1) + "]";
            // Generic parameters are shown by name alone, even when qualified is set.
            if (type.IsGenericParameter)
                return type.Name;

            string keyword;
            if (useKeywords && type.FullName != null && TypeKeywords.TryGetValue(type.FullName, out keyword))
                return keyword;

            var name = type.Name;
            // Strips the arity suffix, so "List`1" becomes "List" before the arguments are
            // appended.
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);
            // The generic arguments of a nested type start with those of its declaring types.
            var arguments = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
            // For Dictionary<TKey, TValue>.Enumerator, both the type and its declaring type have
            // two arguments, so inherited is 2 and no brackets are added. Qualified, it reads
            // "System.Collections.Generic.Dictionary<TKey, TValue>.Enumerator".
            var inherited = type.IsNested && type.DeclaringType.IsGenericType ? type.DeclaringType.GetGenericArguments().Length : 0;
            if (arguments.Length > inherited)
                name += "<" + String.Join(", ", arguments.Skip(inherited).Select(argument => GetTypeName(argument, false, true))) + ">";

            if (!qualified)
                return name;
            // A nested type takes its namespace from the outermost declaring type through this
            // recursion, not from its own Namespace.
            if (type.IsNested)
                return GetTypeName(type.DeclaringType, true, false) + "." + name;
            // Types in the global namespace are shown with their bare name.
            return String.IsNullOrEmpty(type.Namespace) ? name : type.Namespace + "." + name;
        }
    }
}
