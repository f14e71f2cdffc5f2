namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Defines the modes in which instances of <see cref="IExpressionEvaluator"/> can execute.
    /// </summary>
    public enum ExpressionExecutionMode { Evaluate, InferResultType }
}
