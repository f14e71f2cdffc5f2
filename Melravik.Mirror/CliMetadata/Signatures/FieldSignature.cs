namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// The signature of a field (FIELD, II.23.2.4): its type with its custom modifiers.
    /// </summary>
    public class FieldSignature : MemberRefSignature
    {
        public FieldSignature(Param fieldType)
        {
            this.FieldType = fieldType;
        }

        public Param FieldType { get; private set; }
    }
}
