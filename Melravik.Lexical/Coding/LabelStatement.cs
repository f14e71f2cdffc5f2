namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Marks the position of a label in a statement list.
    /// </summary>
    public class LabelStatement : Statement
    {
        /// <summary>
        /// Initializes a new instance of the LabelStatement type.
        /// </summary>
        /// <param name="label">The label placed here.</param>
        public LabelStatement(Label label)
        {
            this.Label = label;
        }

        /// <summary>
        /// Gets the label placed here.
        /// </summary>
        public Label Label { get; private set; }

        protected override void ValidateCore(CodingContext context)
        {
            if (this.Label == null)
            {
                context.RecordError(new ValidationError(this, nameof(Label), Messages.PropertyNotSetErrorMessage));
            }
        }
    }
}
