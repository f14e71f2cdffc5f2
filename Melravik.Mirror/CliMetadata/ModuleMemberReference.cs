using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Names a member by module and metadata token, holding the member itself only weakly.
    /// </summary>
    public class ModuleMemberReference
    {
        /// <summary>
        /// The reference to nothing: no module, token 0.
        /// </summary>
        public static readonly ModuleMemberReference Null = new ModuleMemberReference(null, 0);

        private WeakReference _member;

        public ModuleMemberReference(MemberInfo member)
            : this(member.Module, member.MetadataToken)
        {
            this._member = new WeakReference(member);
        }

        public ModuleMemberReference(Module module, int token)
        {
            this.Module = module;
            this.Token = token;
        }

        /// <summary>
        /// Returns a reference to the token's member, or <see cref="Null"/> when the token's row is 0.
        /// </summary>
        public static ModuleMemberReference FromModuleToken(Module module, int token)
        {
            return CodedIndex.IsNullToken(token) ? Null : new ModuleMemberReference(module, token);
        }

        /// <summary>
        /// Tells whether the reference is null or refers to nothing.
        /// </summary>
        public static bool IsEmpty(ModuleMemberReference reference)
        {
            return reference == null || reference.Module == null;
        }

        public Module Module { get; private set; }

        public int Token { get; private set; }

        public override bool Equals(object obj)
        {
            if (!(obj is ModuleMemberReference)) return false;
            var other = (ModuleMemberReference)obj;
            // Compares scope name and token, not module instance; a null module never equals
            // anything, itself included.
            return
                this.Module != null && other.Module != null &&
                this.Module.ScopeName == other.Module.ScopeName &&
                this.Token == other.Token;
        }

        public override int GetHashCode()
        {
            // Equal references always share a token.
            return this.Token;
        }

        public MemberInfo LoadMember()
        {
            // The member is held weakly so it can be collected; once gone, or never set, it is
            // resolved again from module and token.
            var member = this._member != null ? (MemberInfo)this._member.Target : null;
            if (member == null)
            {
                member = this.Module.ResolveMember(this.Token);
                this._member = new WeakReference(member);
            }
            
            return member;
        }

        public MethodBase LoadMethod()
        {
            return (MethodBase)this.LoadMember();
        }

        public Type LoadType()
        {
            return (Type)this.LoadMember();
        }

        public bool EqualsMember(MemberInfo member)
        {
            return
                member != null && member.Module != null && this.Module != null &&
                this.Token == member.MetadataToken &&
                this.Module.ScopeName == member.Module.ScopeName;
        }
    }
}
