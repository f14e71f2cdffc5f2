namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Represents a Statement that instructs execution to exit the current loop.
    /// </summary>
    public class LoopExitStatement : Statement
    {
        /// <summary>
        /// Has no operands, so validation always succeeds.
        /// </summary>
        protected override void ValidateCore(CodingContext context)
        {
            return;
        }
    }
}
