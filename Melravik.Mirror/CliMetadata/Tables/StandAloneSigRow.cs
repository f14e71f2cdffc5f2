namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the StandAloneSig table (ECMA-335 II.22.36). A signature not attached to a member: local variables or a calli target.
    /// </summary>
    public class StandAloneSigRow : MetadataRow
    {
        [Signature(SignatureKind.StandAloneSig)]
        public SignatureRef Signature { get; set; }
    }
}
