using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A member in a list that can be searched by name: the member and how it is shown.
    /// </summary>
    internal class TypeMemberItem
    {
        public TypeMemberItem(MemberInfo member, MemberViewInfo viewInfo)
        {
            Member = member;
            ViewInfo = viewInfo;
        }

        public MemberInfo Member { get; private set; }

        public MemberViewInfo ViewInfo { get; private set; }

        /// <summary>
        /// The name that searches match.
        /// </summary>
        public string MemberName
        {
            get { return Member.Name; }
        }
    }
}
