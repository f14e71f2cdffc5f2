using System;
using System.IO;

namespace Melravik.Lexical.Preprocessing
{
    /// <summary>
    /// A context of preprocessing on a file.
    /// </summary>
    public class PreprocessorSourceContext : IDisposable
    {
        #region Construction

        /// <summary>
        /// Creates a new PreprocessorSourceContext instance.
        /// </summary>
        /// <param name="fileName">The fully-qualified file name.</param>
        /// <remarks>Does not support passing in an open reader yet.</remarks>
        public PreprocessorSourceContext(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            FileName = fileName;

            // The file is opened immediately, so a missing path throws here. The reader stays open
            // until Dispose.
            _reader = new StreamReader(fileName);
            // The index starts at -1 so that the first ReadLine makes it 0, the index of the first
            // line.
            CurrentLineIndex = -1;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the file name opened by this context.
        /// </summary>
        public string FileName { get; private set; }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            _reader.Dispose();
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the index of the current line that was last read by ReadLine.
        /// </summary>
        public int CurrentLineIndex { get; private set; }

        /// <summary>
        /// Reads the next line from the file.
        /// </summary>
        /// <returns>The next source line from the file.</returns>
        public string ReadLine()
        {
            var result = _reader.ReadLine();
            // The index is also incremented on the call that returns null at end of file.
            CurrentLineIndex++;
            return result;
        }

        #endregion

        #region Data
        private readonly TextReader _reader;
        #endregion
    }
}
