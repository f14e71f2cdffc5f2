/*
 * Pairs a metadata token with the module it came from, so the same token value read from two
 * modules compares and hashes as distinct; ToString shows the token through CodedIndex.
 */
using System.Reflection;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    using Melravik.Mirror.CliMetadata;

    internal struct MetadataToken
    {
        public int Value { get; private set; }

        public Module SourceModule { get; private set; }

        public MetadataToken(int value, Module sourceModule) : this()
        {
            this.Value = value;
            this.SourceModule = sourceModule;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MetadataToken)) return false;
            var tkn = (MetadataToken)obj;
            return tkn.Value == this.Value && tkn.SourceModule == this.SourceModule;
        }

        public override int GetHashCode()
        {
            // XOR of the token and the module's hash agrees with Equals, since equal tokens share
            // both value and module.
            int hash = this.Value ^ this.SourceModule.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            return CodedIndex.FromToken(this.Value).ToString();
        }
    }
}
