namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Represents an attribute which identifies a coded index.
    /// </summary>
    public class CodedIndexAttribute : MetadataFieldAttribute
    {
        #region Public Properties

        /// <summary>
        /// Gets the type of the coded index.
        /// </summary>
        public CodedIndexType Type { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CodedIndexAttribute"/> class.
        /// </summary>
        /// <param name="type">
        /// The type of coded index.
        /// </param>
        public CodedIndexAttribute(CodedIndexType type)
        {
            // Stored unchanged. It names the coded index kind, which CodedIndex.FromRawValue needs
            // in order to decode a raw column value.
            Type = type;
        }

        #endregion
    }
}
