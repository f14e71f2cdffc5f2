using System;

namespace Melravik.Environment.Documents
{
    /// <summary>
    /// Shows that something failed: a caption, a line of detail and the exception's message.
    /// </summary>
    [ViewType(typeof(ErrorDocumentView))]
    public class ErrorDocumentViewModel : DocumentViewModel
    {
        public Exception Exception { get; set; }

        public UiString MainCaption { get; set; }

        public UiString Detail { get; set; }

        /// <summary>
        /// The caption, so that a host that heads the error by its text names the error.
        /// </summary>
        public override string ToString()
        {
            return (string)MainCaption;
        }
    }
}
