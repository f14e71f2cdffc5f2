using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// What every member read from metadata carries: its module and token, and the types it is
    /// declared in and reached through (set in object initializers; null for top-level types and
    /// global members).
    /// </summary>
    internal struct CliMemberBasicInfo
    {
        internal CliModule module;
        internal int token;
        internal Type declaringType;
        internal Type reflectedType;

        public CliMemberBasicInfo(CliModule module, int token)
        {
            this.module = module;
            this.token = token;
            this.declaringType = null;
            this.reflectedType = null;
        }

        /// <summary>
        /// Takes a token written as a <see cref="MetadataTokenType"/> value, whose high bit makes
        /// the int form awkward.
        /// </summary>
        public CliMemberBasicInfo(CliModule module, uint token)
            : this(module, unchecked((int)token))
        {
        }
    }
}
