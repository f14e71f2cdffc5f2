using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the ExportedType table (ECMA-335 II.22.14). A type exported by the assembly from another of its modules, or forwarded to another assembly.
    /// </summary>
    public class ExportedTypeRow : MetadataRow
    {
        [ConstantField(typeof(int))]
        public TypeAttributes Flags { get; set; }

        public uint TypeDefId { get; set; }

        public StringRef TypeName { get; set; }

        public StringRef TypeNamespace { get; set; }

        [CodedIndex(CodedIndexType.Implementation)]
        public CodedIndex Implementation { get; set; }
    }
}
