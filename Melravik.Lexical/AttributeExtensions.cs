using System;
using System.Reflection;

namespace Melravik.Lexical
{
    /// <summary>
    /// Attribute lookups on reflected members.
    /// </summary>
    internal static class AttributeExtensions
    {
        /// <summary>
        /// Gets the first attribute of type T on the member, inherited ones included, or null if
        /// there is none.
        /// </summary>
        /// <param name="member">The member to inspect.</param>
        public static T GetCustomAttribute<T>(MemberInfo member) where T : Attribute
        {
            // Mono returns an attribute inherited by a method that is not overridden twice, and
            // Attribute.GetCustomAttribute throws AmbiguousMatchException for it, so the first
            // element of the full list is taken instead.
            Attribute[] attributes = Attribute.GetCustomAttributes(member, typeof(T), true);

            return attributes.Length > 0 ? (T)attributes[0] : null;
        }
    }
}
