namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the MethodImpl table (ECMA-335 II.22.27). A method body that implements a method declaration.
    /// </summary>
    public class MethodImplRow : MetadataRow
    {
        [SimpleIndex(MetadataTableNumber.TypeDef)]
        public CodedIndex Class { get; set; }

        [CodedIndex(CodedIndexType.MethodDefOrRef)]
        public CodedIndex MethodBody { get; set; }

        [CodedIndex(CodedIndexType.MethodDefOrRef)]
        public CodedIndex MethodDeclaration { get; set; }
    }
}
