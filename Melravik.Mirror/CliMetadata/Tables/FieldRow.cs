using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the Field table (ECMA-335 II.22.15). A field.
    /// </summary>
    public class FieldRow : MetadataRow
    {
        [ConstantField(typeof(short))]
        public FieldAttributes Flags { get; set; }

        public StringRef Name { get; set; }

        [Signature(SignatureKind.Field)]
        public SignatureRef Signature { get; set; }
    }
}
