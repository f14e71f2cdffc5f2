namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// A named position in a statement list, the target of branch statements.
    /// </summary>
    public class Label
    {
        /// <summary>
        /// Initializes a new instance of the Label type.
        /// </summary>
        /// <param name="name">The name of the label.</param>
        public Label(string name)
        {
            ArgumentValidation.CheckNullArgument("name", name);
            this.Name = name;
        }

        /// <summary>
        /// Gets the name of the label.
        /// </summary>
        public string Name { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
