namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the GenericParamConstraint table (ECMA-335 II.22.21). A constraint on a generic parameter.
    /// </summary>
    public class GenericParamConstraintRow : MetadataRow
    {
        [SimpleIndex(MetadataTableNumber.GenericParam)]
        public CodedIndex Owner { get; set; }

        [CodedIndex(CodedIndexType.TypeDefOrRef)]
        public CodedIndex Constraint { get; set; }
    }
}
