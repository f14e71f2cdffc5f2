using System;
using System.Linq;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// How a member or assembly shows in the views: a short C#-like heading and an icon key of
    /// <see cref="MetadataIconKeys"/>. Icons stay keys, so the type loads without WPF.
    /// </summary>
    public class MemberViewInfo
    {
        private MemberViewInfo(string heading, string iconKey)
        {
            Heading = heading;
            IconKey = iconKey;
        }

        /// <summary>
        /// The name as C# writes it, e.g. List&lt;T&gt; or Add(T).
        /// </summary>
        public string Heading { get; private set; }

        public string IconKey { get; private set; }

        public static MemberViewInfo GetMemberViewInfo(object member)
        {
            var assembly = member as Assembly;
            if (assembly != null)
                return new MemberViewInfo(assembly.GetName().Name, MetadataIconKeys.Assembly);

            var type = member as Type;
            if (type != null)
                return new MemberViewInfo(CSharpDocumentBuilder.GetTypeReferenceText(type, type), GetMemberIconKey(type));

            var memberInfo = (MemberInfo)member;
            var heading = memberInfo.Name;
            var method = member as MethodBase;
            if (method != null)
            {
                heading = (method.IsConstructor ? method.DeclaringType.Name.Split('`')[0] : method.Name)
                    + "(" + String.Join(", ", method.GetParameters().Select(p => CSharpDocumentBuilder.GetTypeReferenceText(p.ParameterType, method))) + ")";
            }
            return new MemberViewInfo(heading, GetMemberIconKey(memberInfo));
        }

        /// <summary>
        /// The kind's key, with "_private", "_family" or "_assembly" for what is not public.
        /// </summary>
        public static string GetMemberIconKey(MemberInfo member)
        {
            if (member == null)
                throw new ArgumentNullException("member");

            var type = member as Type;
            if (type != null)
            {
                var kind = type.IsInterface ? MetadataIconKeys.Interface : type.IsEnum ? MetadataIconKeys.Enum : type.IsValueType ? MetadataIconKeys.Struct
                    : type.BaseType != null && type.BaseType.FullName == "System.MulticastDelegate" ? MetadataIconKeys.Delegate : MetadataIconKeys.Class;
                if (type.IsPublic || type.IsNestedPublic)
                    return kind;
                if (kind == MetadataIconKeys.Delegate && type.IsNestedPrivate)
                    return MetadataIconKeys.PrivateDelegate;
                return kind + (type.IsNestedPrivate ? "_private" : type.IsNestedFamily || type.IsNestedFamORAssem ? "_family" : "_assembly");
            }

            MethodBase accessor;
            string key;
            switch (member.MemberType)
            {
                case MemberTypes.Field:
                    var field = (FieldInfo)member;
                    return GetAccessIconKey(MetadataIconKeys.Field, field.IsPublic, field.IsPrivate, field.IsFamily || field.IsFamilyOrAssembly);
                case MemberTypes.Property:
                    key = MetadataIconKeys.Property;
                    accessor = ((PropertyInfo)member).GetAccessors(true).FirstOrDefault();
                    break;
                case MemberTypes.Event:
                    key = MetadataIconKeys.Event;
                    accessor = ((EventInfo)member).GetAddMethod(true);
                    break;
                default:
                    key = MetadataIconKeys.Method;
                    accessor = member as MethodBase;
                    break;
            }
            if (accessor == null)
                return key;
            return GetAccessIconKey(key, accessor.IsPublic, accessor.IsPrivate, accessor.IsFamily || accessor.IsFamilyOrAssembly);
        }

        private static string GetAccessIconKey(string key, bool isPublic, bool isPrivate, bool isFamily)
        {
            return isPublic ? key : key + (isPrivate ? "_private" : isFamily ? "_family" : "_assembly");
        }
    }
}
