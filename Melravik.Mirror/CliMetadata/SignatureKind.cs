namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// The kinds of signature blob (ECMA-335 II.23.2), by the column that points at them.
    /// </summary>
    public enum SignatureKind
    {
        /// <summary>
        /// MethodDef.Signature: a method definition signature.
        /// </summary>
        MethodDef,

        /// <summary>
        /// MemberRef.Signature: a field signature when the first byte is 0x06, else a method
        /// reference signature.
        /// </summary>
        MemberRef,

        /// <summary>
        /// Field.Signature.
        /// </summary>
        Field,

        /// <summary>
        /// Property.Type.
        /// </summary>
        Property,

        /// <summary>
        /// StandAloneSig.Signature: local variables when the first byte is 0x07, else a method
        /// signature for calli.
        /// </summary>
        StandAloneSig,

        /// <summary>
        /// TypeSpec.Signature.
        /// </summary>
        TypeSpec,

        /// <summary>
        /// MethodSpec.Instantiation.
        /// </summary>
        MethodSpec
    }
}
