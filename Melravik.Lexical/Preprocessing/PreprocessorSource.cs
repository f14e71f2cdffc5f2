using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Melravik.Lexical.Preprocessing
{
    /// <summary>
    /// Source text that is preprocessed by a PreprocessorBase.
    /// </summary>
    public class PreprocessorSource : TextSource
    {
        #region Construction

        /// <summary>
        /// Creates a new PreprocessorSource instance.
        /// </summary>
        /// <param name="fileName">The totally qualified file name to pull source code from.</param>
        /// <param name="preprocessor">The preprocessor to run on the file.</param>
        public PreprocessorSource(string fileName, PreprocessorBase preprocessor)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (preprocessor == null) throw new ArgumentNullException("preprocessor");

            // The stack holds the suspended includers; CurrentContext is the file being read and
            // is never on the stack.
            _contextStack = new Stack<PreprocessorSourceContext>();

            Preprocessor = preprocessor;
            CurrentContext = new PreprocessorSourceContext(fileName);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the preprocessor that runs for this type.
        /// </summary>
        public PreprocessorBase Preprocessor { get; private set; }

        #endregion

        #region Processing
        /// <summary>
        /// Gets or sets the current context.
        /// </summary>
        protected PreprocessorSourceContext CurrentContext { get; private set; }

        /// <summary>
        /// Reads text from the head of the current context.
        /// </summary>
        /// <returns>A string of the line currently at the head of the file, or null if EOF.</returns>
        protected string ReadSourceLine()
        {
            // Once every file is exhausted, CurrentContext is null and later calls keep returning
            // null.
            if (!HasContext) return null;

            var result = CurrentContext.ReadLine();

            // When an included file ends, reading resumes in the file that included it. Looping
            // handles an includer that is also already at its end, or an empty include.
            while (result == null && _contextStack.Count > 0)
            {
                CurrentContext = _contextStack.Pop();

                result = CurrentContext.ReadLine();
            }

            // Clearing the context here marks end of input for HasContext and stops
            // ReadTextBlock's outer loop.
            if (result == null) CurrentContext = null;

            return result;
        }

        /// <summary>
        /// Whether this source has a context that can be read.
        /// </summary>
        protected bool HasContext { get { return CurrentContext != null; } }

        /// <summary>
        /// Open an include for reading and pushes it on the the context stack.
        /// </summary>
        /// <param name="fileName">The object of the include.</param>
        protected void OpenInclude(string fileName, bool isLocal)
        {
            string concatenatedName = null;
            bool isValid = false;

            if (Path.IsPathRooted(concatenatedName))
            {
                concatenatedName = fileName;
                isValid = File.Exists(concatenatedName);
            }
            else
            {
                // Relative names are first tried beside the file currently being read.
                concatenatedName = Path.Combine(Path.GetDirectoryName(CurrentContext.FileName), fileName);
                isValid = File.Exists(concatenatedName);

                if (!isValid)
                {
                    if (isLocal)
                    {
                        // Local includes then try each suspended includer's folder, innermost
                        // first, because a Stack enumerates from its top.
                        foreach (var context in _contextStack)
                        {
                            concatenatedName = Path.Combine(Path.GetDirectoryName(context.FileName), fileName);

                            isValid = File.Exists(concatenatedName);

                            if (isValid)
                            {
                                break;
                            }
                        }
                    }

                    if (!isValid)
                    {
                        // The configured directories are tried last, in list order, and the first
                        // existing match wins.
                        foreach (var dir in Preprocessor.IncludeDirectories)
                        {
                            concatenatedName = Path.Combine(dir, fileName);

                            isValid = File.Exists(concatenatedName);

                            if (isValid)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            if (isValid)
            {
                var context = new PreprocessorSourceContext(concatenatedName);

                // The current file is suspended and the include becomes active, so it is read to
                // its end before the includer resumes.
                _contextStack.Push(CurrentContext);
                CurrentContext = context;
            }
            else
            {
                // Nothing is pushed for a missing include, so reading continues in the current
                // file after the hook runs.
                OnMissingInclude(fileName);
            }
        }

        /// <summary>
        /// Called when an include was searched for, but the file could not be found.
        /// </summary>
        /// <param name="fileName">The filename that could not be found.</param>
        protected virtual void OnMissingInclude(string fileName)
        {

        }

        /// <summary>
        /// Scans a string for a balanced closing parenthesis.
        /// </summary>
        /// <param name="str">The string to scan.</param>
        /// <param name="startIndex">The index to begin scanning from.</param>
        /// <returns>The index of the closing parenthesis, or -1 if no match is found.</returns>
        public static int ScanForClosingParenthesis(string str, int startIndex)
        {
            // Depth counts parentheses opened after startIndex. A ')' that takes depth below zero
            // closes the one opened before startIndex. For example, in "a(b)c)" scanned from 0,
            // index 5 is returned.
            int depth = 0;
            for (var i = startIndex; i < str.Length; i++)
            {
                var c = str[i];
                switch (c)
                {
                    case '(':
                        depth++;
                        break;

                    case ')':
                        depth--;
                        if (depth < 0)
                        {
                            return i;
                        }
                        break;
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines if the source line is continued to the next one.
        /// </summary>
        /// <param name="line">The source line to check, and strip if continued.</param>
        /// <returns>True if the line is continued.</returns>
        /// <remarks>Overridable since what counts as continuation may vary between languages.</remarks>
        protected virtual bool IsLineContinued(ref string line)
        {
            // Only a single trailing backslash counts; a line ending in "\\ " with trailing space
            // is not continued.
            var continued = line != null && line.EndsWith("\\");
            if (continued) line = line.Substring(0, line.Length - 1);
            return continued;
        }

        /// <summary>
        /// Reads a preprocessed block of text from this source.
        /// </summary>
        /// <param name="length">The number of characters to read.</param>
        /// <returns>A textual source where the content was passed through the preprocessor.</returns>
        protected override string ReadTextBlock(int length)
        {
            var resultBuilder = new StringBuilder(length);

            // The length is a lower bound only: whole logical lines are appended, so the result
            // may exceed it.
            while (HasContext && resultBuilder.Length < length)
            {
                var lineBuilder = new StringBuilder(length);
                var continued = false;

                do
                {
                    // Physical lines are joined until one does not end in a continuation. A
                    // continuation on the last line simply ends at end of input.
                    var nextLine = ReadSourceLine();
                    if (nextLine != null)
                    {
                        // Trigraphs are replaced before the continuation check so that a trigraph
                        // can form the trailing backslash.
                        nextLine = SubstituteTrigraphs(nextLine);
                        continued = IsLineContinued(ref nextLine);
                        lineBuilder.Append(nextLine);
                    }
                    else
                    {
                        continued = false;
                    }
                }
                while (continued);

                var preprocessed = PreprocessLine(lineBuilder);

                // Lines that preprocess to empty, such as directives or blank lines, are dropped
                // rather than emitted as blank lines.
                if (!string.IsNullOrEmpty(preprocessed))
                    resultBuilder.AppendLine(preprocessed);
            }

            return resultBuilder.ToString();
        }

        /// <summary>
        /// Substitutes trigraphs.
        /// </summary>
        /// <param name="line">The line to substitute in.</param>
        /// <returns>A modified line with trigraphs substituted.</returns>
        protected virtual string SubstituteTrigraphs(string line)
        {
            return line;
        }

        /// <summary>
        /// Preprocesses a single line.
        /// </summary>
        /// <param name="lineBuilder">The line to process.</param>
        /// <returns>The processed line.</returns>
        /// <remarks>Overridable because behaviour and directives may vary between languages.</remarks>
        protected virtual string PreprocessLine(StringBuilder lineBuilder)
        {
            return lineBuilder.ToString();
        }
        #endregion

        #region Data
        private readonly Stack<PreprocessorSourceContext> _contextStack;
        #endregion
    }

    /// <summary>
    /// Base type for preprocessors, with emphasis on generic types.
    /// </summary>
    /// <typeparam name="TError">The type of error this preprocessor provides.</typeparam>
    // ReSharper disable once UnusedTypeParameter
    public class PreprocessorSource<TError> : PreprocessorSource
        where TError : PreprocessorError
    {
        #region Construction

        /// <summary>
        /// Creates a new PreprocessorSource instance.
        /// </summary>
        /// <param name="fileName">The totally qualified file name to pull source code from.</param>
        /// <param name="preprocessor">The preprocessor to run on the file.</param>
        internal PreprocessorSource(string fileName, PreprocessorBase preprocessor)
            : base(fileName, preprocessor)
        {
        }

        #endregion
    }
}
