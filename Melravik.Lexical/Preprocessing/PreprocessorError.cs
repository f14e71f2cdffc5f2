namespace Melravik.Lexical.Preprocessing
{
    /// <summary>
    /// Describes an error that occurred during preprocessing.
    /// </summary>
    public class PreprocessorError
    {
        #region Construction

        /// <summary>
        /// Creates a new PreprocessorError instance.
        /// </summary>
        /// <param name="severity">How severe the error is.</param>
        /// <param name="location">Where the error occurred.</param>
        public PreprocessorError(MessageSeverity severity, SourceLocation location)
        {
            // Both values are fixed at construction, so an error record never changes after it is
            // created.
            Severity = severity;
            Location = location;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the severity of the error.
        /// </summary>
        public MessageSeverity Severity { get; private set; }

        /// <summary>
        /// Gets the location of the error in the file.
        /// </summary>
        public SourceLocation Location { get; private set; }

        #endregion
    }
}
