namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Continues execution at a label (goto).
    /// </summary>
    public class BranchStatement : Statement
    {
        /// <summary>
        /// Initializes a new instance of the BranchStatement type.
        /// </summary>
        /// <param name="target">The label execution continues at.</param>
        public BranchStatement(Label target)
        {
            this.Target = target;
        }

        /// <summary>
        /// Gets the label execution continues at.
        /// </summary>
        public Label Target { get; private set; }

        public override string ToString()
        {
            return "goto " + this.Target;
        }

        protected override void ValidateCore(CodingContext context)
        {
            if (this.Target == null)
            {
                context.RecordError(new ValidationError(this, nameof(Target), Messages.PropertyNotSetErrorMessage));
            }
        }
    }
}
