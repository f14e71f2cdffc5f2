namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// A string found in binary data, with its position.
    /// </summary>
    public struct ScannedString
    {
        public ScannedString(string text, long startOffset)
            : this()
        {
            this.Text = text;
            this.StartOffset = startOffset;
        }

        public string Text { get; private set; }

        /// <summary>
        /// The position of the string's first byte in the scanned stream.
        /// </summary>
        public long StartOffset { get; private set; }
    }
}
