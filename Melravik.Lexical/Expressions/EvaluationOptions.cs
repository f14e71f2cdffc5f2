using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Options of an expression evaluation.
    /// </summary>
    [Flags]
    public enum EvaluationOptions
    {
        /// <summary>
        /// Plain evaluation.
        /// </summary>
        None = 0,

        /// <summary>
        /// A subexpression that gives no result stands for itself, as a value of type Expression.
        /// </summary>
        SelfOnFail = 1,

        /// <summary>
        /// Only the result types are determined; no values are computed.
        /// </summary>
        TypeInfoOnly = 2
    }
}
