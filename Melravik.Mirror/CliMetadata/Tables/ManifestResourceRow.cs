using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the ManifestResource table (ECMA-335 II.22.24). A resource of the assembly.
    /// </summary>
    public class ManifestResourceRow : MetadataRow
    {
        public uint Offset { get; set; }

        [ConstantField(typeof(int))]
        public ResourceAttributes Flags { get; set; }

        public StringRef Name { get; set; }

        [CodedIndex(CodedIndexType.Implementation)]
        public CodedIndex Implementation { get; set; }
    }
}
