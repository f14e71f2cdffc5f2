namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the MethodSemantics table (ECMA-335 II.22.28). A method in its role for a property or event.
    /// </summary>
    public class MethodSemanticsRow : MetadataRow
    {
        [ConstantField(typeof(short))]
        public MethodSemanticsAttributes Semantics { get; set; }

        [SimpleIndex(MetadataTableNumber.MethodDef)]
        public CodedIndex Method { get; set; }

        [CodedIndex(CodedIndexType.HasSemantics)]
        public CodedIndex Association { get; set; }
    }
}
