/*
 * Read-only record of one validation failure, holding the failing element, the name of the
 * offending property and a message. ValidateCore implementations build these and pass them to the
 * context's RecordError.
 */
using System.Diagnostics;

namespace Melravik.Lexical.Coding
{
    public class ValidationError
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Element element;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string propertyName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string message;

        public Element Element { get => element; private set => element = value; }

        public string PropertyName { get => propertyName; private set => propertyName = value; }

        public string Message { get => message; private set => message = value; }

        public ValidationError(Element element, string propertyName, string message)
        {
            // All three arguments go through the null check before any field is assigned.
            ArgumentValidation.CheckNullArgument(nameof(element), element);
            ArgumentValidation.CheckNullArgument(nameof(propertyName), propertyName);
            ArgumentValidation.CheckNullArgument(nameof(message), message);
            this.Element = element;
            this.PropertyName = propertyName;
            this.Message = message;
        }
    }
}
