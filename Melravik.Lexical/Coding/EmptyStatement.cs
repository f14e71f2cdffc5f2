namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Represents a do-nothing statement.
    /// </summary>
    public class EmptyStatement : Statement
    {
        /// <summary>
        /// An empty statement has no parts, so there is nothing to validate.
        /// </summary>
        protected override void ValidateCore(CodingContext context)
        {
            return;
        }
    }
}
