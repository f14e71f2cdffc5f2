namespace Melravik.Lexical.Coding
{
    using Melravik.Lexical.Expressions;
    using System;

    /// <summary>
    /// Represents a ReturnStatement instance.
    /// </summary>
    public class ReturnStatement : Statement
    {
        #region Properties

        /// <summary>
        /// Gets the Expression to return from the Method.
        /// </summary>
        public Expression Expression { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes a new instance of the ReturnStatement type.
        /// </summary>
        /// <param name="expression">The expression to return from the method.</param>
        public ReturnStatement(Expression expression)
        {
            // A null expression is allowed and means a return with no value. Both ToString and the
            // C# writer handle it that way.
            this.Expression = expression;
        }

        /// <summary>
        /// Returns the System.String that represents the current ReturnStatement instance.
        /// </summary>
        /// <returns>A System.String that represents the current ReturnStatement instance.</returns>
        public override string ToString()
        {
            // For example, this gives "return" for null, and otherwise "return " followed by the
            // expression's own ToString text.
            return this.Expression == null ? "return" : String.Format("return {0}", this.Expression);
        }

        /// <summary>
        /// Performs no checks, so a null Expression is accepted here.
        /// </summary>
        protected override void ValidateCore(CodingContext context)
        {
            return;
        }

        #endregion
    }
}
