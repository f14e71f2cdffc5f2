namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Exposes field data stored in the image. Rva is null when the field has none.
    /// </summary>
    public interface IMirrorFieldInfo
    {
        /// <summary>
        /// Gets the Relative Virtual Address for a field if it has one.
        /// </summary>
        int? Rva { get; }

        /// <summary>
        /// Gets the raw byte data that is the constant of this field, if there is one.
        /// </summary>
        byte[] GetRawData();
    }
}
