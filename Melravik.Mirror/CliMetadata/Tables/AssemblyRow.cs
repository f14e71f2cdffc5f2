using System.Reflection;
using System.Configuration.Assemblies;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the Assembly table (ECMA-335 II.22.2). The assembly this module is the manifest of; one row at most.
    /// </summary>
    public class AssemblyRow : MetadataRow
    {
        [ConstantField(typeof(int))]
        public AssemblyHashAlgorithm HashAlgId { get; set; }

        public ushort MajorVersion { get; set; }

        public ushort MinorVersion { get; set; }

        public ushort BuildNumber { get; set; }

        public ushort RevisionNumber { get; set; }

        [ConstantField(typeof(int))]
        public AssemblyNameFlags Flags { get; set; }

        public BlobRef PublicKey { get; set; }

        public StringRef Name { get; set; }

        public StringRef Culture { get; set; }
    }
}
