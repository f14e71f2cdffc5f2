using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// An exception reported during an evaluation, with the frame that was active.
    /// </summary>
    public class ExpressionError
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionError"/> class.
        /// </summary>
        /// <param name="exception">The reported exception.</param>
        /// <param name="frame">The active frame, or null outside any expression.</param>
        public ExpressionError(Exception exception, ExpressionEvaluationFrame frame)
        {
            ArgumentValidation.CheckNullArgument("exception", exception);

            Exception = exception;
            Frame = frame;
        }

        /// <summary>
        /// Gets the reported exception.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Gets the frame that was active when the exception was reported, or null.
        /// </summary>
        public ExpressionEvaluationFrame Frame { get; private set; }
    }
}
