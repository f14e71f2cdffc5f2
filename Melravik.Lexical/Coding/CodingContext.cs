using System.Collections.Generic;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Collects the errors found while a code model is validated and tracks the elements being
    /// validated, innermost last.
    /// </summary>
    public class CodingContext
    {
        private readonly Stack<Element> _elements;

        /// <summary>
        /// Initializes a new instance of the CodingContext type.
        /// </summary>
        public CodingContext()
        {
            _elements = new Stack<Element>();
            Errors = new List<ValidationError>();
        }

        /// <summary>
        /// Gets the errors recorded so far, in the order they were found.
        /// </summary>
        public List<ValidationError> Errors { get; private set; }

        /// <summary>
        /// Registers the start of an element's validation.
        /// </summary>
        public void EnterElement(Element element)
        {
            ArgumentValidation.CheckNullArgument("element", element);
            _elements.Push(element);
        }

        /// <summary>
        /// Registers the end of an element's validation, which must be the innermost one.
        /// </summary>
        public void LeaveElement(Element element)
        {
            ArgumentValidation.CheckNullArgument("element", element);
            _elements.Pop();
        }

        /// <summary>
        /// Records a validation error.
        /// </summary>
        public void RecordError(ValidationError error)
        {
            ArgumentValidation.CheckNullArgument("error", error);
            Errors.Add(error);
        }
    }
}
