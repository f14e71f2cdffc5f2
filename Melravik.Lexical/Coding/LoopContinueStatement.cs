namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Represents a Statement that instructs execution to continue in the current loop.
    /// </summary>
    public class LoopContinueStatement : Statement
    {
        /// <summary>
        /// Has no operands, so validation has nothing to check.
        /// </summary>
        protected override void ValidateCore(CodingContext context)
        {
            return;
        }
    }
}
