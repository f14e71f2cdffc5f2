using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the GenericParam table (ECMA-335 II.22.20). A generic parameter of a type or method.
    /// </summary>
    public class GenericParamRow : MetadataRow
    {
        public ushort Number { get; set; }

        [ConstantField(typeof(short))]
        public GenericParameterAttributes Flags { get; set; }

        [CodedIndex(CodedIndexType.TypeOrMethodDef)]
        public CodedIndex Owner { get; set; }

        public StringRef Name { get; set; }
    }
}
