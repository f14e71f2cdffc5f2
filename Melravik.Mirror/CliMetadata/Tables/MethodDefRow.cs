using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the MethodDef table (ECMA-335 II.22.26). A method defined in this module.
    /// </summary>
    public class MethodDefRow : MetadataRow
    {
        public uint Rva { get; set; }

        [ConstantField(typeof(short))]
        public MethodImplAttributes ImplFlags { get; set; }

        [ConstantField(typeof(short))]
        public MethodAttributes Flags { get; set; }

        public StringRef Name { get; set; }

        [Signature(SignatureKind.MethodDef)]
        public SignatureRef Signature { get; set; }

        [SimpleIndex(MetadataTableNumber.Param)]
        public CodedIndex ParamList { get; set; }
    }
}
