using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the TypeDef table (ECMA-335 II.22.37). A type defined in this module.
    /// </summary>
    public class TypeDefRow : MetadataRow
    {
        [ConstantField(typeof(int))]
        public TypeAttributes Flags { get; set; }

        public StringRef TypeName { get; set; }

        public StringRef TypeNamespace { get; set; }

        [CodedIndex(CodedIndexType.TypeDefOrRef)]
        public CodedIndex Extends { get; set; }

        [SimpleIndex(MetadataTableNumber.Field)]
        public CodedIndex FieldList { get; set; }

        [SimpleIndex(MetadataTableNumber.MethodDef)]
        public CodedIndex MethodList { get; set; }
    }
}
