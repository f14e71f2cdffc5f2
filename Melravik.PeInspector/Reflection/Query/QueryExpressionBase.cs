using System;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Query
{
    /// <summary>
    /// A query in query syntax (from ... where ... select ...), raised by the decompiler from
    /// calls to the Queryable operators. It stands for source code only and has no value.
    /// </summary>
    internal abstract class QueryExpressionBase : Expression
    {
        /// <summary>
        /// The clauses of the query up to its select, the from clause first in the chain.
        /// </summary>
        public QueryClause Source { get; protected set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            throw new NotSupportedException();
        }
    }
}
