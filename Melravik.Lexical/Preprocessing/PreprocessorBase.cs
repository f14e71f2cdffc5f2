using System;
using System.Collections.Generic;
using System.Globalization;

namespace Melravik.Lexical.Preprocessing
{
    /// <summary>
    /// A preprocessor that works on a language with directives.
    /// </summary>
    public class PreprocessorBase
    {
        #region Public Static Members

        /// <summary>
        /// Parses the given string as a numeral, if possible.
        /// </summary>
        /// <param name="text">The string to parse.</param>
        /// <returns>The value of the numeral in the string, or null if it was not a numeral.</returns>
        public static int? ParseNumeric(string text)
        {
            if (text == null) throw new ArgumentNullException("text");

            int value;
            // Plain decimal is the default; only a lowercase "0x" prefix switches to hex, so
            // "0X1F" fails to parse and yields null.
            var numberStyle = NumberStyles.Integer;
            if (text.StartsWith("0x"))
            {
                // The prefix is stripped because the hex number style does not accept "0x"; for
                // example "0x1F" becomes "1F" and parses to 31.
                text = text.Substring(2);
                numberStyle = NumberStyles.HexNumber;
            }

            // A null provider means the current culture is used, and out-of-range text such as
            // "99999999999" yields null instead of throwing.
            return int.TryParse(text, numberStyle, null, out value) ? (int?)value : null;
        }

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new PreprocessorBase instance.
        /// </summary>
        public PreprocessorBase()
        {
            IncludeDirectories = new List<string>();
            Defines = new Dictionary<string, DefinedToken>();
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the list of fully-qualified paths to additional directories to search for included headers.
        /// </summary>
        public IList<string> IncludeDirectories { get; private set; }

        /// <summary>
        /// Gets the collection of tokens that this preprocessor understands as being defined.
        /// If the value is not null, the defined macro is taken to have that value. If it
        /// cannot be parsed as a numeral, any uses of it are left in their original text.
        /// </summary>
        public IDictionary<string, DefinedToken> Defines { get; private set; }

        /// <summary>
        /// Convenience method to add an entry to the Defines dictionary.
        /// </summary>
        /// <param name="name">The name of the token.</param>
        /// <param name="value">The value of the token, using generic "defined" value for null or non-numeral values.</param>
        public DefinedToken DefineToken(string name, string value = null)
        {
            DefinedToken token;

            // A null value makes the token define to its own name, while a non-numeric value is
            // kept only as text with no numeric value.
            if (value != null)
            {
                var val = ParseNumeric(value);
                token = val == null
                            ? new DefinedToken(name, name, value)
                            : new DefinedToken(name, name, value, val.Value);
            }
            else
            {
                token = new DefinedToken(name, name, name);
            }

            // Dictionary.Add throws on a duplicate name, so a token cannot be redefined through
            // this method.
            Defines.Add(name, token);

            return token;
        }

        /// <summary>
        /// Creates a source of preprocessed text from a source and this preprocessor.
        /// </summary>
        /// <param name="fileName">The target of the preprocessor.</param>
        /// <returns>A preprocessor source.</returns>
        protected virtual PreprocessorSource CreateSourceFor(string fileName)
        {
            return new PreprocessorSource(fileName, this);
        }

        /// <summary>
        /// Preprocesses a text file according to this preprocessor.
        /// </summary>
        /// <param name="fileName">The name of the file to process.</param>
        /// <returns>A source wrapping for the file and this preprocessor.</returns>
        public PreprocessorSource Preprocess(string fileName)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");

            // Subclasses choose the concrete source type by overriding CreateSourceFor, so this
            // stays the single entry point.
            var source = CreateSourceFor(fileName);

            return source;
        }
        #endregion
    }
}
