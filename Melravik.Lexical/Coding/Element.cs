namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Represents a discrete element of textual code.
    /// </summary>
    public abstract class Element
    {
        /// <summary>
        /// Validates the current Element instance and throws an exception if validation fails.
        /// </summary>
        /// <param name="context">The CodingContext to associate with the Element instance.</param>
        protected abstract void ValidateCore(CodingContext context);

        /// <summary>
        /// Validates the element against the specified CodingContext.
        /// </summary>
        /// <param name="context">The CodingContext under which the Element instance will be validated.</param>
        public void Validate(CodingContext context)
        {
            // A null context is rejected before EnterElement is called, so enter and leave calls
            // on the context always refer to this element.
            ArgumentValidation.CheckNullArgument("context", context);
            context.EnterElement(this);
            // ValidateCore runs between EnterElement and LeaveElement. If it throws, the exception
            // propagates and LeaveElement is not reached.
            this.ValidateCore(context);
            context.LeaveElement(this);
        }
    }
}
