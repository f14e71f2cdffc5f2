using Melravik.Mirror.CliMetadata;
using System;
using System.Reflection;

namespace Melravik.PeInspector.Sandbox
{
    /// <summary>
    ///     Serializable reference to a member (method or field) declared by a CLI
    ///     class that can be loaded into a sandbox's load context.
    /// </summary>
    [Serializable]
    public abstract class MemberRef
    {
        internal abstract MemberInfo Resolve(IAssemblyLoadContext loadContext);

        /// <summary>
        /// Records the declaring assembly and the member's metadata token so the member can be
        /// found again in another load context.
        /// </summary>
        public static MemberRef FromMember(MemberInfo member)
        {
            if (member == null) throw new ArgumentNullException("member");
            TypeRef declType = TokenTypeRef.FromType(member.DeclaringType);
            var memberRef = new MethodTokenRef()
            {
                assemblyRef = AssemblyRef.FromAssembly(member.DeclaringType.Assembly),
                token = member.MetadataToken
            };
            return memberRef;
        }
    }

    [Serializable]
    internal class MethodTokenRef : MemberRef
    {
        internal AssemblyRef assemblyRef;
        internal int token;

        /// <summary>
        /// The token is resolved in the manifest module, so it only finds members declared in that
        /// module.
        /// </summary>
        internal override MemberInfo Resolve(IAssemblyLoadContext loadContext)
        {
            var asm = assemblyRef.Resolve(loadContext);
            var member = asm.ManifestModule.ResolveMember(token);
            return member;
        }
    }
}
