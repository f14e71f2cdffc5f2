namespace Melravik.Lexical.Preprocessing
{
    /// <summary>
    /// A structure denoting a location in a text source being preprocesed.
    /// </summary>
    public struct SourceLocation
    {
        #region Construction

        /// <summary>
        /// Creates a new SourceLocation instance.
        /// </summary>
        /// <param name="lineIndex">The line the location describes.</param>
        /// <param name="characterIndex">The character the location describes.</param>
        /// <param name="fileName">The file this location is in.</param>
        public SourceLocation(int lineIndex, int characterIndex, string fileName)
            : this()
        {
            // Indexes are stored as given, with no range checks; the ReadLine counter in the
            // source context is zero-based.
            LineIndex = lineIndex;
            CharacterIndex = characterIndex;
            // FileName may be null because the constructor performs no check.
            FileName = fileName;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the index of the line of this location.
        /// </summary>
        public int LineIndex { get; private set; }

        /// <summary>
        /// Gets the index of the character of this location.
        /// </summary>
        public int CharacterIndex { get; private set; }

        /// <summary>
        /// Gets the file of this location.
        /// </summary>
        public string FileName { get; private set; }

        #endregion
    }
}
